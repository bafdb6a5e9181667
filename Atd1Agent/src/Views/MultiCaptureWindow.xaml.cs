/*
 * Captures a timed series of frames from the plugin device. OnTake starts a background worker that
 * runs until AutoFaceCaptureSeconds have elapsed. On each pass it reports the remaining
 * milliseconds as progress and queues a frozen clone of the device's current image, then sleeps
 * AutoFaceCaptureSpan milliseconds. The progress handler redraws the countdown text and the border
 * colour. Closing the window cancels the worker, and only a run that finishes without being
 * cancelled sets DialogResult to true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Atd1Agent.Properties;
using Atd1Detector;
using WeldaLio;

namespace Atd1Agent.Views
{
    using Settings = Atd1Agent.Properties.Settings;

    public partial class MultiCaptureWindow
    {
        /// <summary>
        /// Reports remaining time as progress and can be stopped by ClosingEventHandler.
        /// </summary>
        private readonly BackgroundWorker _captureWorker = new BackgroundWorker
        {
            WorkerReportsProgress = true,
            WorkerSupportsCancellation = true
        };

        /// <summary>
        /// Filled on the image source's dispatcher thread, and handed back as the worker result.
        /// </summary>
        public Queue<BitmapSource> CaptureImages = new Queue<BitmapSource>();
        readonly string _captureTemplate =
            $@"撮影しています。{Environment.NewLine}残り {{0}} 秒です。";

        public MultiCaptureWindow()
        {
            Plugin.GetDevice().Mode = DetectionMode.CAPTURE;
            InitializeComponent();

            SetDevice();
            _captureWorker.DoWork += (s, e) =>
            {
                var sender = s as BackgroundWorker;
                var capture_end = DateTime.Now.AddSeconds(Settings.Default.AutoFaceCaptureSeconds);
                var capture_span = Settings.Default.AutoFaceCaptureSpan;
                while (DateTime.Now < capture_end)
                {
                    // Progress carries the remaining milliseconds rather than a percentage, so
                    // 2500 ms left later shows as 3 seconds.
                    sender?.ReportProgress((int)(capture_end - DateTime.Now).TotalMilliseconds);

                    var source = Plugin.GetDevice().ImageSource;
                    // A WPF object belongs to the thread that created it, so the clone is made on
                    // the dispatcher that owns source. Freezing the copy lets other threads use
                    // it. If source is null, nothing is queued on that pass.
                    source?.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var face_image = source.Clone();
                        if (face_image.CanFreeze) face_image.Freeze();
                        CaptureImages.Enqueue(face_image);
                    }));
                    Thread.Sleep(capture_span);
                    // Cancellation marks the result and ends the series.
                    if (sender != null && sender.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                }
                e.Result = CaptureImages;
            };
            _captureWorker.ProgressChanged += (s, e) =>
            {
                double sec = e.ProgressPercentage / 1000.0;
                // Rounding up the remaining time means the label never shows 0 while time is still
                // left. For example, 2.4 s left gives 3.
                var count = (int)Math.Ceiling(sec);
                var text = string.Format(_captureTemplate, count);
                // Assigns only when the text changes, because progress arrives once per capture
                // span.
                if (UserInfo.Text != text) UserInfo.Text = text;

                // With 2.4 s left, count is 3 and Round gives 2, so the border is dark red. With
                // 2.6 s left, both are 3, so it is red. The colour therefore changes at each half
                // second.
                ImageBorder.BorderBrush = count > (int)Math.Round(sec) ? Brushes.DarkRed : Brushes.Red;
            };
            _captureWorker.RunWorkerCompleted += (s, e) =>
            {
                // A cancelled or failed run leaves DialogResult unset. Only a normal finish sets
                // it to true, which closes the dialog.
                if (e.Cancelled)
                {
                    Logging.info("複数顔画像の撮影：キャンセル");
                    return;
                }
                if (e.Error != null)
                {
                    Logging.error(e.Error.Message);
                    return;
                }
                Logging.info("複数顔画像の撮影：完了");
                DialogResult = true;
            };
        }

        internal void SetDevice(string name = null)
        {
            var notifier = DeviceNotifier.GetInstance();
            Monitor.DataContext = notifier;
        }

        private void OnTake(object sender, RoutedEventArgs e)
        {
            Logging.info("複数顔画像の撮影開始");
            // Disabled so the button cannot start a second run, since RunWorkerAsync throws while
            // the worker is busy.
            Take.IsEnabled = false;
            Plugin.GetDevice().Mode = DetectionMode.CAPTURE;
            _captureWorker.RunWorkerAsync("複数顔画像の撮影");
        }

        private void ClosingEventHandler(object sender, CancelEventArgs e)
        {
            // The worker sees the request after its current sleep. The completed handler then logs
            // the cancellation.
            if (_captureWorker.IsBusy) _captureWorker.CancelAsync();
        }
    }
}
