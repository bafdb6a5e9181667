/*
 * A user control where the active user picks a team and a task from two linked combo boxes, types
 * two detail texts, and toggles the user's working state. On construction it publishes itself
 * through the static Instance and, if an active user exists, fills both lists and restores the
 * team, task and details saved through TaskSetting. The task list is always rebuilt as the masters
 * of the selected team, sorted by name. Starting work first re-syncs the lists and checks that the
 * selected ids still exist. Ending work re-syncs the lists and keeps the selected task when it is
 * still present.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Atd1Agent.Models;
using Atd1Agent.Settings;
using WeldaLio;

namespace Atd1Agent.Views
{
    /// <summary>
    /// TaskWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TaskWindow : UserControl
    {
        // フィールド
        public static TaskWindow Instance;
        /// <summary>
        /// The user whose data the view shows; in this class only the constructor sets it, from
        /// User.ActiveUser.
        /// </summary>
        private User _user;

        public TaskWindow()
        {
            InitializeComponent();
            // Lets outside code reach this control, for example to call DoTaskChange or
            // saveTaskSetting; it holds the most recently constructed control.
            Instance = this;
            SetUser(User.ActiveUser);
            if (_user != null)
            {
                // boot=true restores the saved selection; checkFlag=false skips keeping a current
                // task, since nothing is selected yet.
                SetComboBoxData(true, false);
            }
        }

        // UI設定
        private void SetUser(User user)
        {
            // 対象ユーザ
            _user = user;
            // Both controls take the user as DataContext, so their bindings read from the user
            // object.
            DoTaskChanged.DataContext = _user;
            DoTaskStatus.DataContext = _user;
        }

        // チーム/タスク情報をセット
        private void SetComboBoxData(bool boot, bool checkFlag)
        {
            // 最新化と欠損補完
            if (!_user.task_usable)
            {
                // When tasks are not usable for this user, the whole control is hidden and nothing
                // is synced or bound.
                Visibility = Visibility.Collapsed;
                return;
            }
            var response = _user.SyncTeamGroups(true);
            // The team list is rebound when the sync succeeded or a cached list already exists, so
            // a failed sync still shows cached groups; a failed sync with no groups leaves the
            // previous binding.
            if (_user.TeamGroups.Count != 0 || response.success)
                TeamComboBox.DataContext = _user.TeamGroups;

            _user.SyncTaskMasters();

            if (checkFlag)
            {
                var result = false;
                var taskId = string.Empty;

                // 現在の値を取得
                if (TeamComboBox.SelectedValue != null && TaskComboBox.SelectedValue != null &&
                    _user.TeamGroups.Count != 0 && _user.TaskMasters.Count != 0)
                {
                    // taskId stays empty unless both selections exist and both lists are
                    // non-empty; an empty id only matches a master whose _id is empty.
                    taskId = TaskComboBox.SelectedValue.ToString();
                }

                // コンボボックスをセット
                SetTaskComboBox();

                // 最新のチーム/タスクマスターに該当しない場合はスルー
                for (var i = 0; i < _user.TaskMasters.Count; i++)
                {
                    // Scans every master without stopping early; result becomes true if any id
                    // equals taskId.
                    if (_user.TaskMasters[i]._id.CompareTo(taskId) == 0)
                    {
                        result = true;
                    }
                }
                if (result)
                {
                    // コンボボックスを再セット
                    var groupId = TeamComboBox.SelectedValue.ToString();
                    // Rebuilds the same filtered, name-sorted list that SetTaskComboBox bound, so
                    // positions agree. Example: masters of this group named B, A, C sort to A, B,
                    // C; if taskId belongs to C, newIndex is 2.
                    var taskList = _user.TaskMasters.Where(task => task.group_id == groupId).OrderBy(task => task.name).ToList();
                    // If the task is not in this team's list, FirstOrDefault gives null, IndexOf
                    // returns -1 and the selection is cleared.
                    var newIndex = taskList.IndexOf(taskList.Where(task => task._id == taskId).FirstOrDefault());
                    TaskComboBox.SelectedIndex = newIndex;
                }
            }

            if (boot)
            {
                var settingData = TaskSetting.LoadSetting();

                if (settingData.team_id != string.Empty)
                {
                    // A saved team id that is not in TeamGroups yields IndexOf(null) = -1, leaving
                    // no team selected.
                    TeamComboBox.SelectedIndex = _user.TeamGroups.IndexOf(_user.TeamGroups.Where(team => team._id == settingData.team_id).FirstOrDefault());
                }

                var index = -1;
                if (settingData.task_id != string.Empty)
                {
                    // The list is filtered by the saved team_id rather than the combo's value, and
                    // sorted the same way as SetTaskComboBox, so the saved task's index matches
                    // what the combo shows.
                    IList<TaskMaster> dataContext = _user.TaskMasters.Where(task => task.group_id == settingData.team_id).OrderBy(task => task.name).ToList();
                    TaskComboBox.DataContext = dataContext;
                    index = dataContext.IndexOf(dataContext.Where(task => task._id == settingData.task_id).FirstOrDefault());
                    TaskComboBox.SelectedIndex = index;
                }

                // Details are restored only when the saved task was found (index != -1); otherwise
                // the text boxes keep their current text.
                if (settingData.detail1 != string.Empty && index != -1)
                {
                    Detail1Text.Text = settingData.detail1;
                }

                if (settingData.detail2 != string.Empty && index != -1)
                {
                    Detail2Text.Text = settingData.detail2;
                }
            }
        }

        /// <summary>
        /// 状態変更ボタンクリック時の処理
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void DoTaskChanged_Click(object sender, RoutedEventArgs e)
        {
            // work=false lets the toggle run whether the user is starting or stopping.
            DoTaskChangeEnd(false);
        }

        /// <summary>
        /// 「ポップアップから状態を変更する」外部処理のためのアクセッサ
        /// </summary>
        public void DoTaskChange()
        {
            // work=true makes this a no-op unless the user is currently working, so an external
            // caller can only end the task.
            DoTaskChangeEnd(true);
        }

        /// <summary>
        /// 状態変更の終了時の処理
        /// </summary>
        /// <param name="work">作業開始かどうか</param>
        private void DoTaskChangeEnd(bool work)
        {
            // 作業終了を失敗
            if (work && !_user.DoTask)
                return;

            // 画面からTask情報を更新
            if ((TeamComboBox.SelectedValue != null)
                && (TaskComboBox.SelectedValue != null)
                && (_user.TeamGroups.Count != 0)
                && (_user.TaskMasters.Count != 0))
            {
                // Looks up the display names of the selected team and task by id and stores them,
                // with both details, in Task before the state changes.
                Task.taskTeamName = _user.TeamGroups
                    .Where(team => (team._id == TeamComboBox.SelectedValue.ToString()))
                    .Select(team => team.name)
                    .FirstOrDefault().ToString();
                Task.taskName = _user.TaskMasters
                    .Where(task => (task._id == TaskComboBox.SelectedValue.ToString()))
                    .Select(task => task.name)
                    .FirstOrDefault().ToString();
            }
            Task.TaskDetail1 = Detail1Text.Text.ToString();
            Task.TaskDetail2 = Detail2Text.Text.ToString();

            // Starting requires checkTeamAndTask, which re-syncs the lists. On failure, both lists
            // are rebound from the refreshed data, the details are cleared and DoTask is left
            // unchanged.
            if (!_user.DoTask && !checkTeamAndTask())
            {
                //開始押したらTeam,Taskを最新にする。
                // コンボボックスをセット
                TeamComboBox.DataContext = _user.TeamGroups;
                SetTaskComboBox();

                // 補足情報を 1/2 初期化
                Detail1Text.Text = string.Empty;
                Detail2Text.Text = string.Empty;

                return;
            }

            // 作業状態の変更
            _user.DoTask = !_user.DoTask;

            // 作業終了時
            if (!_user.DoTask)
            {
                // チーム・タスク一覧の再更新
                SetComboBoxData(false, true);

                // 補足情報を 1/2 初期化
                Detail1Text.Text = string.Empty;
                Detail2Text.Text = string.Empty;
            }

        }

        /// <summary>
        /// タスクの設定を保存
        /// </summary>
        public void saveTaskSetting()
        {
            // Loads the existing settings first, so a null selection keeps the saved id; both
            // details are always overwritten.
            var settingData = TaskSetting.LoadSetting();

            if (TeamComboBox.SelectedValue != null)
            {
                settingData.team_id = TeamComboBox.SelectedValue.ToString();
            }

            if (TaskComboBox.SelectedValue != null)
            {
                settingData.task_id = TaskComboBox.SelectedValue.ToString();
            }
            settingData.detail1 = Detail1Text.Text;
            settingData.detail2 = Detail2Text.Text;

            TaskSetting.SaveSetting(settingData);
        }

        /// <summary>
        /// Captures the selected ids, re-syncs both lists, and then requires each id to exist. The
        /// team is checked before the task, and the first miss shows an error box, logs and returns
        /// false. The task id is searched among all masters, not only those of the selected team.
        /// </summary>
        private bool checkTeamAndTask()
        {
            bool teamResult = false;
            bool taskResult = false;
            string teamId = string.Empty;
            string taskId = string.Empty;

            // 現在の値を取得
            if (TeamComboBox.SelectedValue != null && TaskComboBox.SelectedValue != null)
            {
                // If either selection is null, both ids stay empty.
                teamId = TeamComboBox.SelectedValue.ToString();
                taskId = TaskComboBox.SelectedValue.ToString();
            }

            //最初に最新化
            _user.SyncTeamGroups(true);
            _user.SyncTaskMasters();

            for (var i = 0; i < _user.TeamGroups.Count; i++)
            {
                if (_user.TeamGroups[i]._id.CompareTo(teamId) == 0)
                {
                    //存在した時点でtrue
                    teamResult = true;
                }
            }
            if(!teamResult)
            {
                MessageBox.Show("指定したチームが存在しないため、タスク開始に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                Logging.error("指定したチームが存在しないため、タスク開始に失敗しました。");
                return false;
            }

            for (var i = 0; i < _user.TaskMasters.Count; i++)
            {
                if (_user.TaskMasters[i]._id.CompareTo(taskId) == 0)
                {
                    //存在した時点でtrue
                    taskResult = true;
                }
            }
            if(!taskResult)
            {
                MessageBox.Show("指定したタスクが存在しないため、タスク開始に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                Logging.error("指定したタスクが存在しないため、タスク開始に失敗しました。");
                return false;
            }

            return true;
        }

        private void TeamComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetTaskComboBox();
        }

        /// <summary>
        /// With no team selected the task list is unbound; otherwise it holds only that team's
        /// masters, sorted by name.
        /// </summary>
        private void SetTaskComboBox()
        {
            if (TeamComboBox.SelectedValue != null)
            {
                var groupId = TeamComboBox.SelectedValue.ToString();
                TaskComboBox.DataContext = _user.TaskMasters
                    .Where(task => task.group_id == groupId)
                    .OrderBy(task => task.name)
                    .ToList();
            }
            else
            {
                TaskComboBox.DataContext = null;
            }
        }
    }
}
