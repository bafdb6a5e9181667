/*
 * Shows a dialog with three combo boxes, each filled from a setting object's list of choices and
 * opened on its current value. OK copies the selections back into those objects and saves the
 * application's Properties.Settings. Cancel closes without writing anything. Default only moves
 * the selections to each object's default.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Atd1Detector
{
    /// <summary>
    /// SimpleSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SimpleSettingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Each object supplies a choice list, a current value and a default, which are read by
        /// InitSetting and Default_Click and written by SaveSetting.
        /// </summary>
        public DetectionLevel DetectionLevel = new DetectionLevel();
        public CertificationLevel CertificationLevel = new CertificationLevel();
        public DeterminationSpeed DeterminationSpeed = new DeterminationSpeed();

        public SimpleSettingWindow()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.InitSetting();
        }
        
        /// <summary>
        /// 選択肢を設定する
        /// </summary>
        public void InitSetting()
        {
            // 追跡検出
            this.DetectionLevelUI.ItemsSource = this.DetectionLevel.Values;
            // Selecting the current value makes the list open on the stored choice.
            this.DetectionLevelUI.SelectedItem = this.DetectionLevel.Value;
            // 認証制度
            this.CertificationLevelUI.ItemsSource = this.CertificationLevel.Values;
            this.CertificationLevelUI.SelectedItem = this.CertificationLevel.Value;
            // 判定速さ
            this.DeterminationSpeedUI.ItemsSource = this.DeterminationSpeed.Values;
            this.DeterminationSpeedUI.SelectedItem = this.DeterminationSpeed.Value;
        }
        public void SaveSetting()
        {
            // The casts expect each selected item to be an item from the list bound in
            // InitSetting.
            this.DetectionLevel.Value = (Level5)this.DetectionLevelUI.SelectedItem;
            this.CertificationLevel.Value = (Level5)this.CertificationLevelUI.SelectedItem;
            this.DeterminationSpeed.Value = (Level3)this.DeterminationSpeedUI.SelectedItem;
            // This save runs only after all three values are assigned.
            Atd1Detector.Properties.Settings.Default.Save();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.SaveSetting();
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The setting objects keep their earlier values because SaveSetting is not called.
            this.Close();
        }

        private void Default_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is stored here; the defaults take effect only if OK then runs SaveSetting.
            this.DetectionLevelUI.SelectedItem = this.DetectionLevel.DefaultValue;
            this.CertificationLevelUI.SelectedItem = this.CertificationLevel.DefaultValue;
            this.DeterminationSpeedUI.SelectedItem = this.DeterminationSpeed.DefaultValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
