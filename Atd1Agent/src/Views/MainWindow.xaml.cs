/*
 * Signs the user in through a repeating dialog, then starts the device plugin named in the saved
 * account setting and listens for its RecognizeStatus changes. Each change is recorded with its
 * time, and going away during a task offers to end that task. Picking a pause length stops the
 * device and arms a timer whose tick resumes it. Signing out saves task settings, stops the
 * device, finishes the recorder, deletes the certification and runs sign-in again. The converters
 * below turn status, detection mode and face coordinates into brushes, prompt text and scaled
 * pixels for XAML bindings, reaching shared state through the static Instance and
 * Plugin.GetDevice().
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Atd1Agent.Models;
using Atd1Agent.Settings;
using Atd1Detector;
using DetectData;
using WeldaLio;

namespace Atd1Agent.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック。サインインしてデバイスを動かし、在席状態の変化を記録して送る。
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set in the constructor and read by RectConverter to reach the Monitor image, so it
        /// always points at the most recently constructed window.
        /// </summary>
        public static MainWindow Instance;

        /// <summary>
        /// Gets every status change with its timestamp, and is finished with the sign-out time.
        /// </summary>
        private readonly StatusRecorder _recorder = new StatusRecorder();
        /// <summary>
        /// Its Tick resumes the device once the pause interval passes, and ClickResume stops it so
        /// the tick fires only once per pause.
        /// </summary>
        private readonly DispatcherTimer _restartTimer = new DispatcherTimer();
        /// <summary>
        /// Holds the device from the last StartDevice so its handler can be detached before the
        /// next start.
        /// </summary>
        private IDevice _device;
        /// <summary>
        /// Plugin name captured at sign-in and reused by each restart after a pause.
        /// </summary>
        private string _plugin;

        public MainWindow()
        {
            Instance = this;
            InitializeComponent();
            DataContext = DeviceNotifier.GetInstance();
            StopTimeComboBox.ItemsSource = new List<StopTime>
            {
                new StopTime { Name = "15分", Minute = 15 },
                new StopTime { Name = "30分", Minute = 30 },
                new StopTime { Name = "1時間", Minute = 60 },
            };
            // The tick passes null event args, which ClickResume never reads.
            _restartTimer.Tick += (s, e) => ClickResume(s, null);
            // Sign-in waits for Loaded because the dialogs use this window as Owner, and WPF
            // requires an owner that has already been shown.
            Loaded += (s, e) => SignIn();
        }

        /// <summary>
        /// サインインできるまでアカウント設定を聞き、サインインしたらタスクとデバイスを始める
        /// </summary>
        private void SignIn()
        {
            var data = AccountSetting.LoadSetting();
            string message = null;
            // Repeats until certification succeeds with user data, so a wrong entry only reopens
            // the dialog.
            while (true)
            {
                // The message is null on the first pass and holds the previous failure afterwards.
                var window = new SignInWindow(data, message) { Owner = this };
                if (window.ShowDialog() != true)
                {
                    // Cancelling the dialog closes the main window before any task or device is
                    // started.
                    Close();
                    return;
                }
                // The entered setting is saved before certification, so rejected values also
                // persist.
                AccountSetting.SaveSetting(data);
                var response = new Certification(data).Post();
                if (response.success && response.data != null)
                {
                    User.ActiveUser = response.data;
                    break;
                }
                // A message "X" with cause "Y" shows as "X : Y", and an empty or null cause shows
                // "X" alone.
                message = string.IsNullOrEmpty(response.cause) ? response.message : response.message + " : " + response.cause;
            }
            Logging.info("サインイン : " + data.id);
            UserName.Text = User.ActiveUser.name;
            // The task view is created only after ActiveUser is set.
            TaskHost.Content = new TaskWindow();
            _plugin = data.plugin;
            StartDevice();
        }

        private void StartDevice()
        {
            // Detaching first keeps a restarted device from delivering each change to two
            // handlers.
            if (_device != null) _device.PropertyChanged -= OnDevicePropertyChanged;
            _device = Plugin.StartDevice(_plugin);
            _device.PropertyChanged += OnDevicePropertyChanged;
            // Pushes the current status at once, so the recorder starts from the device's state
            // instead of waiting for the next change.
            OnStatusChanged(_device.RecognizeStatus);
        }

        private void StopDevice()
        {
            _restartTimer.Stop();
            Plugin.StopDevice();
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property change is ignored.
            if (e.PropertyName != "RecognizeStatus") return;
            var status = ((IDevice) sender).RecognizeStatus;
            // The status is read when the event fires and handled later on the window's
            // dispatcher, where dialogs and controls may be used.
            Dispatcher.BeginInvoke(new Action(() => OnStatusChanged(status)));
        }

        /// <summary>
        /// 状態の変化を記録し、作業中に離席したら作業を終えるか聞く
        /// </summary>
        private void OnStatusChanged(RecognizeStatuses status)
        {
            // サインアウト後に届いた状態は前のユーザーのものなので記録しない
            if (User.ActiveUser == null) return;
            // Every status reaching this point is recorded, including repeats of the same value.
            _recorder.Change(status, DateTime.Now);
            if (status == RecognizeStatuses.AWAY && User.ActiveUser?.DoTask == true)
            {
                // Only a confirmed dialog toggles the task through TaskWindow, and declining
                // leaves it running.
                if (new ConfirmWindow("離席しました。作業を終了しますか？") { Owner = this }.ShowDialog() == true)
                    TaskWindow.Instance?.DoTaskChange();
            }
        }

        private void ClickRegist(object sender, RoutedEventArgs e)
        {
            // A confirmed dialog saves the registrations the device has collected.
            if (new RegistWindow(0) { Owner = this }.ShowDialog() == true)
                Plugin.GetDevice().SaveRegists();
            else // 何も登録しなかったときも、登録したときと同じく撮影から認識に戻す
                Plugin.GetDevice().RegistFace = new KeyValuePair<string, System.Windows.Media.Imaging.BitmapSource>(string.Empty, null);
        }

        /// <summary>
        /// 連続撮影した画像をそれぞれ顔として登録する
        /// </summary>
        private void ClickMultiCapture(object sender, RoutedEventArgs e)
        {
            var window = new MultiCaptureWindow { Owner = this };
            // A cancelled dialog or an empty queue resets RegistFace the same way ClickRegist does
            // and registers nothing.
            if (window.ShowDialog() != true || window.CaptureImages.Count == 0)
            {
                Plugin.GetDevice().RegistFace = new KeyValuePair<string, System.Windows.Media.Imaging.BitmapSource>(string.Empty, null);
                return;
            }
            var device = Plugin.GetDevice();
            // Mode is set to REGIST before any image is assigned.
            device.Mode = DetectionMode.REGIST;
            var count = 0;
            foreach (var image in window.CaptureImages)
            {
                device.RegistFace = new KeyValuePair<string, System.Windows.Media.Imaging.BitmapSource>(string.Empty, image);
                // Counts images the device still holds after assignment, so with 5 captured and 3
                // kept the log reads "3/5".
                if (device.RegistFace.Value != null) count++;
            }
            // Registrations are saved once, after all images have been fed.
            device.SaveRegists();
            Logging.info(string.Format("複数顔画像の登録 : {0}/{1}", count, window.CaptureImages.Count));
        }

        private void StopTimeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var stop = StopTimeComboBox.SelectedItem as StopTime;
            // Null arrives when ClickResume clears the selection and this handler runs again, and
            // returning here keeps that from starting a new pause.
            if (stop == null) return;
            StopDevice();
            // Choosing "30分" gives a 30-minute interval before the timer resumes the device.
            _restartTimer.Interval = TimeSpan.FromMinutes(stop.Minute);
            _restartTimer.Start();
            Resume.IsEnabled = true;
            Logging.info("一時停止 : " + stop.Name);
        }

        private void ClickResume(object sender, RoutedEventArgs e)
        {
            // Stopping first keeps a manual resume from being followed by a second restart when
            // the timer would have fired.
            _restartTimer.Stop();
            StopTimeComboBox.SelectedItem = null;
            Resume.IsEnabled = false;
            StartDevice();
        }

        private void ClickSetting(object sender, RoutedEventArgs e)
        {
            // The two setting buttons differ only in the index passed to the plugin, 0 here and 1
            // below.
            var window = Plugin.GetDevice().GetPluginSettingWindow(0);
            window.Owner = this;
            window.ShowDialog();
        }

        private void ClickSimpleSetting(object sender, RoutedEventArgs e)
        {
            var window = Plugin.GetDevice().GetPluginSettingWindow(1);
            window.Owner = this;
            window.ShowDialog();
        }

        private void ClickDeviceSetting(object sender, RoutedEventArgs e)
        {
            // The device setting window is given this window's native handle, not a WPF owner.
            Plugin.GetDevice().ShowDeviceSettingWindow(new WindowInteropHelper(this).Handle);
        }

        private void ClickHome(object sender, RoutedEventArgs e)
        {
            // Nothing opens when there is no active certification or no home URI.
            var uri = Certification.Active?.GetHomeUri();
            if (uri != null) System.Diagnostics.Process.Start(uri.ToString());
        }

        private void ClickVersion(object sender, RoutedEventArgs e)
        {
            new VersionWindow { Owner = this }.ShowDialog();
        }

        private void ClickSignOut(object sender, RoutedEventArgs e)
        {
            // Declining leaves the session untouched.
            if (new ConfirmWindow("サインアウトしますか？") { Owner = this }.ShowDialog() != true) return;
            // Task settings are saved while ActiveUser is still set.
            TaskWindow.Instance?.saveTaskSetting();
            if (User.ActiveUser?.DoTask == true) User.ActiveUser.DoTask = false;
            StopDevice();
            // The recorder is finished after the device stops, with the sign-out time.
            _recorder.Finish(DateTime.Now);
            Certification.Active.Delete();
            // Clearing the user makes OnStatusChanged drop any status still queued from the old
            // device.
            User.ActiveUser = null;
            TaskHost.Content = null;
            // Sign-in runs again, and cancelling it closes the window.
            SignIn();
        }

        private void ClosingEventHandler(object sender, CancelEventArgs e)
        {
            // Saving is skipped when nobody is signed in, for example after a cancelled sign-in,
            // but the device is still stopped.
            if (User.ActiveUser != null) TaskWindow.Instance?.saveTaskSetting();
            StopDevice();
        }
    }

    [ValueConversion(typeof(Brush), typeof(string))]
    public class ParamConverter : IValueConverter
    {
        /// <summary>
        /// Maps a recognise status to one of the shared StatusColors brushes.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Only Brush targets get a colour; any other target type receives null.
            if (targetType != typeof(Brush))
                return null;
            // A non-status value such as null falls back to the default colour instead of throwing
            // on the cast.
            if (!(value is RecognizeStatuses)) return StatusColors.デフォルト;

            switch ((RecognizeStatuses)value)
            {
                // Face tracking has no presence verdict yet, so it shares the unknown colour.
                case RecognizeStatuses.UNKNOWN:
                case RecognizeStatuses.FaceTracking:
                    return StatusColors.不明;
                case RecognizeStatuses.ARRIVAL:
                    return StatusColors.在席;
                case RecognizeStatuses.AWAY:
                    return StatusColors.離席;
                // Lost, error and another-person states all count as an incident.
                case RecognizeStatuses.LOST:
                case RecognizeStatuses.ERROR:
                case RecognizeStatuses.INANOTHER: 
                    return StatusColors.インシデント;
                default:
                    return StatusColors.デフォルト;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Conversion back always yields null.
            return null;
        }
    }

    [ValueConversion(typeof(Brush), typeof(string))]
    public class RectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // Scales a face coordinate from source pixels to on-screen pixels, e.g. x=320 on a
            // 1280-wide source shown 640 wide gives 160. A zero-width or missing Source fails
            // here.
            return (int) value * MainWindow.Instance.Monitor.ActualWidth / MainWindow.Instance.Monitor.Source.Width;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            // Inverse of Convert, mapping on-screen pixels back to source pixels.
            return (int) value * MainWindow.Instance.Monitor.Source.Width / MainWindow.Instance.Monitor.ActualWidth;
        }
    }

    public class ModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // The cast throws for any value that is not a DetectionMode.
            switch ((DetectionMode) value)
            {
                case DetectionMode.SEARCH:
                    // The user and device are read fresh on each conversion, so the text follows
                    // their current state.
                    var user = Models.User.ActiveUser;
                    var device = Plugin.GetDevice();
                    // A stopped device shows only the honorific suffix, whatever the user's state.
                    if (device?.IsRunning == false)
                        return "さん";
                    // Pending approval takes priority over the prompt to take a photo.
                    if (user?.RequestPendding == true)
                        return "さんの顔画像登録の承認待ちです";
                    return "さんの顔画像を撮影してください";
                case DetectionMode.CAPTURE:
                    return "さんの顔画像を撮影しています";
                case DetectionMode.REGIST:
                    return "さんの顔画像を登録しています";
                case DetectionMode.DETECT:
                    return "さんの顔を検出しています";
                case DetectionMode.TRACKING:
                    return "さんの顔を追跡しています";
                default:
                    return "さん";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            // Any reverse conversion yields DETECT regardless of the text.
            return DetectionMode.DETECT;
        }
    }

    /// <summary>
    /// Picks a face-frame colour from the device's status and face count together with a recognised
    /// flag.
    /// </summary>
    public class FaceRectToColorConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects the device first and the recognised flag second; other orders or types throw
            // on the casts.
            var device = (IDevice) values[0];
            var recognized = (bool) values[1];
            var status = device.RecognizeStatus;
            // Faces is enumerated on every conversion to count the visible faces.
            var cnt = device.Faces.Count();

            // The status colour is used only when exactly one face is visible; with none or
            // several faces only the recognised flag decides.
            if (cnt == 1)
            {
                switch (status)
                {
                    case RecognizeStatuses.ARRIVAL:
                        return StatusColors.在席;
                    case RecognizeStatuses.INANOTHER:
                        return StatusColors.インシデント;
                }
            }

            if (!recognized)
            {
                return StatusColors.インシデント;
            }

            // Reached for one face with any other status, or several faces, when recognised is
            // true.
            return StatusColors.在席;
        }//Convert

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return ((string) value).Split(' ');
        }
    }//FaceRectToColorConverter

    public class StatusColors
    {
        /// <summary>
        /// Converts the hex colour strings below into brushes.
        /// </summary>
        private static readonly BrushConverter BrushConverter = new BrushConverter();

        /// <summary>
        /// Brushes are parsed once and shared by every converter call.
        /// </summary>
        public static SolidColorBrush インシデント = (SolidColorBrush) BrushConverter.ConvertFrom("#cf2424");
        public static SolidColorBrush 在席 = (SolidColorBrush) BrushConverter.ConvertFrom("#3ea987");
        public static SolidColorBrush 離席 = (SolidColorBrush) BrushConverter.ConvertFrom("#eda12a");
        /// <summary>
        /// Gray and black come from the built-in Brushes instead of hex strings.
        /// </summary>
        public static SolidColorBrush 不明 = Brushes.Gray;
        public static SolidColorBrush デフォルト = Brushes.Black;
    }
}
