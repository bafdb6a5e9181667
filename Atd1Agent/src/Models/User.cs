/*
 * Represents the signed-in user as the server returns it. It adds team and task lists that are
 * fetched on demand through the active certification's API. Both sync methods replace a list only
 * when the request succeeds with data, so a failure keeps what was loaded before. DoTask posts a
 * task start built from the static Task fields, or a task finish. It changes its value and raises
 * PropertyChanged only after the server accepts the request.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Script.Serialization;
using Atd1Agent.Connections;
using WeldaLio;

namespace Atd1Agent.Models
{
    /// <summary>
    /// サインインしたユーザー。チームとタスクをサーバーと同期し、作業の開始・終了を送る。
    /// </summary>
    public class User : INotifyPropertyChanged
    {
        /// <summary>
        /// サインイン中のユーザー
        /// </summary>
        public static User ActiveUser { get; set; }

        public string _id;
        public string name;
        public string authenticity_token;
        public string reentry_key;
        public bool task_usable;
        /// <summary>
        /// 顔画像登録の承認待ち
        /// </summary>
        public bool request_pendding;

        /// <summary>
        /// A read-only view of the pending flag for binding. ScriptIgnore keeps it out of the JSON,
        /// which already carries request_pendding.
        /// </summary>
        [ScriptIgnore]
        public bool RequestPendding => request_pendding;

        /// <summary>
        /// Kept out of the JSON; only SyncTeamGroups replaces it.
        /// </summary>
        [ScriptIgnore]
        public List<TeamGroup> TeamGroups { get; private set; } = new List<TeamGroup>();

        [ScriptIgnore]
        public List<TaskMaster> TaskMasters { get; private set; } = new List<TaskMaster>();

        /// <summary>
        /// チームを取り直す。force でなければ取得済みのときは取り直さない。失敗したら取得済みのものを残す。
        /// </summary>
        public JsonResponse<List<TeamGroup>> SyncTeamGroups(bool force)
        {
            // Example: with three teams cached and force false, no request is made and the cached
            // list comes back as a success.
            if (!force && TeamGroups.Count != 0)
                return new JsonResponse<List<TeamGroup>> { success = true, data = TeamGroups };
            var response = WebClientEx.Instance.Get<List<TeamGroup>>(Certification.Active.GetApi("team_groups"), null);
            // 取得済みのチームは同じオブジェクトのまま残す: 画面のチームの選択が同期で外れない
            if (response.success && response.data != null) TeamGroups = response.data.Select(team =>
            {
                // Teams are matched by _id. A matched team keeps its object and takes the new
                // name, an unmatched one is added as received, and teams the server no longer
                // returns drop out.
                var kept = TeamGroups.FirstOrDefault(old => old._id == team._id);
                if (kept == null) return team;
                kept.name = team.name;
                return kept;
            }).ToList();
            else Logging.error("チーム取得_失敗 : " + response.message);
            return response;
        }

        /// <summary>
        /// タスクを取り直す。失敗したら取得済みのものを残す。
        /// </summary>
        public JsonResponse<List<TaskMaster>> SyncTaskMasters()
        {
            var response = WebClientEx.Instance.Get<List<TaskMaster>>(Certification.Active.GetApi("task_masters"), null);
            // Unlike teams, tasks are replaced with the new objects on every success.
            if (response.success && response.data != null) TaskMasters = response.data;
            else Logging.error("タスク取得_失敗 : " + response.message);
            return response;
        }

        private bool _doTask;

        /// <summary>
        /// 作業中。true にすると Task の作業を開始し、false にすると終了する。サーバーが受けたときだけ変わる。
        /// </summary>
        [ScriptIgnore]
        public bool DoTask
        {
            get { return _doTask; }
            set
            {
                // Setting the current value again sends no request.
                if (_doTask == value) return;
                // A start posts the current Task fields; a finish posts no body.
                var response = value
                    ? WebClientEx.Instance.Post<Dictionary<string, object>>(Certification.Active.GetApi("tasks/start"), new
                    {
                        team_name = Task.taskTeamName,
                        task_name = Task.taskName,
                        detail1 = Task.TaskDetail1,
                        detail2 = Task.TaskDetail2
                    })
                    : WebClientEx.Instance.Post<Dictionary<string, object>>(Certification.Active.GetApi("tasks/finish"), null);
                if (!response.success)
                {
                    Logging.error((value ? "作業開始_失敗 : " : "作業終了_失敗 : ") + response.message);
                    // On failure _doTask keeps its old value and no change is raised, so listeners
                    // still see the previous state.
                    return;
                }
                Logging.info(value ? "作業開始 : " + Task.taskTeamName + " " + Task.taskName : "作業終了");
                _doTask = value;
                // Raised only after the server accepted the start or finish.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DoTask"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
