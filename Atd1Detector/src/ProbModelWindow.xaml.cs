/*
 * A dialog for three probability-model settings. The constructor copies the saved user values into
 * the controls. OK and Apply write the controls back and persist them, and Cancel only closes, so
 * changes made after the last Apply are dropped.
 */
using System.Windows;
using Atd1Detector.Properties;

namespace Atd1Detector
{
	/// <summary>
	///     ProbModelWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class ProbModelWindow : Window
	{
		public ProbModelWindow()
		{
			InitializeComponent();
			PostProbSlider.Value = Settings.Default.PostProbThreshold;
			CrossPointSlider.Value = Settings.Default.ProbModelCrossPoint;
			IsUsePrivateDistFlag.IsChecked = Settings.Default.IsUsePrivateDistFlag;
		}

		/// <summary>
		/// 尤度はデバイスの次の開始から新しい値で作られる
		/// </summary>
		private void SaveSetting()
		{
			Settings.Default.PostProbThreshold = PostProbSlider.Value;
			Settings.Default.ProbModelCrossPoint = CrossPointSlider.Value;
			// An indeterminate (null) check box is stored as false.
			Settings.Default.IsUsePrivateDistFlag = IsUsePrivateDistFlag.IsChecked == true;
			Settings.Default.Save();
		}
		private void ClickOk(object sender, RoutedEventArgs e)
		{
			SaveSetting();
			Close();
		}
		private void ClickApply(object sender, RoutedEventArgs e)
		{
			SaveSetting();
		}
		private void ClickCancel(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
