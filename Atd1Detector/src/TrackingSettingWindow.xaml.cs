/*
 * A dialog for three tracking settings. The constructor copies the saved user values into the
 * sliders. OK and Apply write the sliders back and persist them, and Cancel only closes, so slider
 * moves made after the last Apply are discarded.
 */
using System.Windows;
using Atd1Detector.Properties;

namespace Atd1Detector
{
	/// <summary>
	///     TrackingSettingWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class TrackingSettingWindow : Window
	{
		public TrackingSettingWindow()
		{
			InitializeComponent();
			TrackingSimSlider.Value = Settings.Default.MinTrackingSimilarity;
			ResetSkinRatioSlider.Value = Settings.Default.TrackingResetSkinRatio;
			ResetHistDistanceSlider.Value = Settings.Default.TrackingResetHistDistance;
		}

		/// <summary>
		/// 追跡器はデバイスの次の開始から新しい値で作られる
		/// </summary>
		private void SaveSetting()
		{
			Settings.Default.MinTrackingSimilarity = TrackingSimSlider.Value;
			Settings.Default.TrackingResetSkinRatio = ResetSkinRatioSlider.Value;
			Settings.Default.TrackingResetHistDistance = ResetHistDistanceSlider.Value;
			// Without Save, the new values would be kept in memory only for this run.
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
