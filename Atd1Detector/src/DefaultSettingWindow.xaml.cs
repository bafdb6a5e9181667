/*
 * Edits the default device's settings in a WPF window. InitSetting fills both combo boxes with
 * every Performance value and copies the device's tracking, probability-model and performance
 * choices into the controls. SaveSetting writes the controls back to the same device object. OK
 * saves and closes, Apply saves and leaves the window open, and Cancel closes without saving. The
 * detail, tracking and probability-model windows open modally over this one, offset from its
 * corner.
 */
using System;
using System.ComponentModel;

using System.Windows;

using Atd1Detector.Properties;

namespace Atd1Detector
{
    /// <summary>
    /// DefaultSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DefaultSettingWindow : Window, INotifyPropertyChanged
    {
        public DefaultSettingWindow()
        {
            InitializeComponent();
            // The combo boxes stay empty until this runs, and it must come after
            // InitializeComponent, which creates the named controls.
            InitSetting();
        }

        //デフォルト設定ウィンドウを開いた時に現在の設定を表示する
        public void InitSetting()
        {
            foreach (string s in Enum.GetNames(typeof(Performance)))
            {
                // Content holds the boxed enum value rather than a string, which is what lets
                // SaveSetting cast it straight back to Performance.
                var item = new System.Windows.Controls.ComboBoxItem { Content = Enum.Parse(typeof(Performance), s) };
                this.ResizePerformance.Items.Add(item);
            }
            foreach (string s in Enum.GetNames(typeof(Performance)))
            {
                var item = new System.Windows.Controls.ComboBoxItem();
                item.Content = Enum.Parse(typeof(Performance), s);
                this.Fps.Items.Add(item);
            }

            // The as cast gives null when no device is returned or it is not a DefaultDevice; in
            // that case the first item of each list is selected instead.
            DefaultDevice d = Plugin.GetDevice(null) as DefaultDevice;
            if (d != null)
            {
                this.EnableTracking.IsChecked = d.EnableTracking;
                this.EnableProbModel.IsChecked = d.EnableProbModel;
                // Selects the item whose displayed text equals the stored value's enum name.
                this.ResizePerformance.Text = d.ResizePerformance.ToString();
                this.Fps.Text = d.FpsPerformance.ToString();
            }
            else
            {
                this.ResizePerformance.SelectedIndex = 0;
                this.Fps.SelectedIndex = 0;
            }
        }

        public void SaveSetting()
        {
            DefaultDevice d = Plugin.GetDevice(null) as DefaultDevice;
            if (d != null)
            {
                // IsChecked is a nullable bool, so the indeterminate state (null) is saved as
                // false.
                d.EnableTracking = this.EnableTracking.IsChecked == true;
                d.EnableProbModel = this.EnableProbModel.IsChecked == true;
                var RP = ResizePerformance.SelectedItem as System.Windows.Controls.ComboBoxItem;
                var FP = Fps.SelectedItem as System.Windows.Controls.ComboBoxItem;
                // With nothing selected, RP is null and the device keeps its previous performance
                // value; the same holds for FP below.
                if (RP?.Content != null)
                {
                    d.ResizePerformance = (Performance)RP.Content;
                }
                if (FP?.Content != null)
                {
                    d.FpsPerformance = (Performance)FP.Content;
                }
            }
        }

        //Okボタンを押してウィンドウを閉じる
        private void ClickOk(object sender, RoutedEventArgs e)
        {
            SaveSetting();
            Close();
        }

        //適用ボタンを押して設定を保存する
        private void ClickApply(object sender, RoutedEventArgs e)
        {
            SaveSetting();
        }

        //キャンセルを押してウィンドウを閉じる
        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void RunCurrentSetting()
        {
        }

        #region プロパティ変更通知
        public event PropertyChangedEventHandler PropertyChanged;

        // このクラスのプロパティが更新されたときにUIに通知するメソッド
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        //詳細ウィンドウ表示
        private void ShowDetailsSetting(object sender, RoutedEventArgs e)
        {
            //自身のウィンドウをオーナーとしてDetailsSettingWindowをモーダル表示する
            new DetailsSettingWindow
            {
                // Owner keeps the child above this window, and ShowDialog blocks until the child
                // closes.
                Owner = this,

                //DefaultSettingウィンドウの位置 + 20 に表示する
                Left = this.Left + 20,
                Top = this.Top + 20
            }.ShowDialog();
        }

        //TrackingSettingウィンドウ表示
        private void ShowTrackingSetting(object sender, RoutedEventArgs e)
        {
            
            //自身のウィンドウをオーナーとしてモーダル表示する
            new TrackingSettingWindow
            {
                Owner = this,

                //DefaultSettingウィンドウの位置 + 20 に表示する
                Left = this.Left + 20,
                Top = this.Top + 20
            }.ShowDialog();
        }

        //ProbModelsettingウィンドウ表示
        private void ShowProbModelSetting(object sender, RoutedEventArgs e)
        {
            new ProbModelWindow
            {
                Owner = this,


                Left = this.Left + 20,
                Top = this.Top + 20
            }.ShowDialog();
        }
    }
}
