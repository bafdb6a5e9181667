/*
 * Takes one face photo after a countdown and lets the user register it. OnTake counts down on a
 * background task, then reads CurrentFace and CurrentDictionaryFace from the device. It then shows
 * the face on the UI thread and keeps the dictionary image. OnRegist hands that image to the
 * device through RegistFace and reads it back. If the result is usable, it adds it to RegistFaces
 * and closes. Closing cancels any running countdown and sets DialogResult according to whether
 * anything was registered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Atd1Agent.Properties;
using Atd1Detector;
using WeldaLio;

namespace Atd1Agent.Views
{
    public partial class RegistWindow
    {
        /// <summary>
        /// Set only when both capture images came back non-null, and read by OnRegist.
        /// </summary>
        private BitmapSource _dictionaryImage;

        private readonly int _index;

        /// <summary>
        /// Replaced on each OnTake. Cancelling it stops the countdown and skips the result handling
        /// on the UI thread.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;
        private Task takeFace;

        /// <summary>
        /// The caller reads this list. OnRegist closes the window right after its first successful
        /// add.
        /// </summary>
        public IList<KeyValuePair<string, BitmapSource>> RegistFaces = new List<KeyValuePair<string, BitmapSource>>();

        public RegistWindow(int index)
        {
            _index = index;
            InitializeComponent();
        }

        private void OnTake(object sender, RoutedEventArgs e)
        {
            Logging.info("顔画像を撮影");
            TakeFacePicture.IsEnabled = false;
            Plugin.GetDevice().Mode = DetectionMode.CAPTURE;
            RegistFacePicture.IsEnabled = false;
            FaceImage.Source = null;
            // Concatenates the countdown length with the start message.
            UserInfo.Text = Properties.Resources.WaitTakeFace + Properties.Resources.StartTakeFaceMessage;
            cancelTokenSource = new CancellationTokenSource();
            var ct = cancelTokenSource.Token;
            takeFace = Task.Factory.StartNew(() =>
            {
                // WaitTakeFace must parse as an integer, or int.Parse throws inside the task. A
                // value of "3" shows 3, 2 and 1, one second apart.
                for (var sec = int.Parse(Properties.Resources.WaitTakeFace); sec > 0; sec--)
                {

                    // Checked once per second, so closing the window ends the countdown within
                    // about a second.
                    if (ct.IsCancellationRequested) return;
                    // Copied to a local because the loop variable is shared across iterations, and
                    // the queued lambda could otherwise show a later value.
                    var text = sec.ToString();
                    CountDown.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CountDown.Text = text;
                    }));
                    Thread.Sleep(1000);
                }
                var image = Plugin.GetDevice().CurrentFace;
                var dicImage = Plugin.GetDevice().CurrentDictionaryFace;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Checked again on the UI thread, because the window may have closed while
                    // this callback was queued.
                    if (ct.IsCancellationRequested) return;

                    CountDown.Text = "";
                    if (image != null && dicImage != null)
                    {
                        UserInfo.Text = Properties.Resources.ConfirmRegistFace;
                        FaceImage.Source = image;
                        _dictionaryImage = dicImage;
                        RegistFacePicture.IsEnabled = true;
                    }
                    else
                    {
                        UserInfo.Text = Properties.Resources.RegistFaceErrorMessage;
                        MessageBox.Show(Properties.Resources.RegistFaceErrorMessage, Properties.Resources.RegistFaceErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        Logging.info("撮影失敗");
                    }
                    // Re-enabled in both branches, so the user can retry after either success or
                    // failure.
                    TakeFacePicture.IsEnabled = true;
                }));
            }, cancelTokenSource.Token);
        }

        private void OnRegist(object sender, RoutedEventArgs e)
        {
            Logging.info("顔画像を登録");
            // The mode changes before the null check, so it stays REGIST even when nothing was
            // captured.
            Plugin.GetDevice().Mode = DetectionMode.REGIST;
            var dic_image = _dictionaryImage;
            if (dic_image == null) return;
            // The result is read back from the same property, and a null Value is treated as
            // failure.
            Plugin.GetDevice().RegistFace = new KeyValuePair<string, BitmapSource>(string.Empty, dic_image);
            var face = Plugin.GetDevice().RegistFace;
            if (face.Value != null)
            {
                RegistFaces.Add(face);
                Close();
            }
            else
            {
                MessageBox.Show("顔画像の登録に失敗しました。撮影しなおしてください。", "登録エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                // Stays disabled until a new capture succeeds and re-enables it.
                RegistFacePicture.IsEnabled = false;
            }
        }

        private void ClosingEventHandler(object sender, CancelEventArgs e)
        {
            cancelTokenSource?.Cancel();
            // True only when at least one face was added to RegistFaces.
            DialogResult = RegistFaces.Count > 0;
        }
    }
}
