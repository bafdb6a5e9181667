/*
 * Edits the default device's detection settings in a dialog. The constructor copies the device's
 * values into the sliders and checkboxes. OK and Apply both write them back through SaveSetting,
 * and only OK also closes the window. Cancel closes without writing, so values already written by
 * Apply stay in place.
 */
using System.Windows;

namespace Atd1Detector
{
	/// <summary>
	///     DetailsSettingWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class DetailsSettingWindow : Window
	{
        /// <summary>
        /// Looked up once per window from Plugin's registry by the key the default device is
        /// registered under; every load and save goes to this one shared instance.
        /// </summary>
        private readonly DefaultDevice _device = Plugin.GetDevice("デフォルト") as DefaultDevice;

        public DetailsSettingWindow()
		{
			InitializeComponent();
            SimSlider.Value = this._device.MinFaceSimilarity;
			WRateSlider.Value = _device.MinFaceWidthRate;
            DictionaryClaheSetting.IsChecked = _device.DictionaryClaheSetting;
            TargetClaheSetting.IsChecked = _device.TargetClaheSetting;
			DetectFaceSkinRatioSlider.Value = _device.DetectFaceSkinRatio;
		}

		private void SaveSetting()
		{
			_device.MinFaceSimilarity = SimSlider.Value;
			_device.MinFaceWidthRate = WRateSlider.Value;
			// IsChecked is a nullable bool, so comparing with true stores false for both unchecked
			// and indeterminate states.
			_device.DictionaryClaheSetting = DictionaryClaheSetting.IsChecked == true;
			_device.TargetClaheSetting = TargetClaheSetting.IsChecked == true;
			_device.DetectFaceSkinRatio = DetectFaceSkinRatioSlider.Value;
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
