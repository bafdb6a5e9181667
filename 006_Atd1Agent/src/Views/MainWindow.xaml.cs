using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using Atd1Detector;
using DetectData;

namespace Atd1Agent.Views
{
    [ValueConversion(typeof(Brush), typeof(string))]
    public class ParamConverter : IValueConverter
    {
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
            switch ((DetectionMode) value)
            {
                case DetectionMode.SEARCH:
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

    public class FaceRectToColorConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects the device first and the recognised flag second; other orders or types throw
            // on the casts.
            var device = (IDevice) values[0];
            var recognized = (bool) values[1];
            var status = device.RecognizeStatus;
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
            var values = ((string) value).Split(' ');
            return values;
        }
    }//FaceRectToColorConverter

    public class StatusColors
    {
        private static readonly BrushConverter BrushConverter = new BrushConverter();

        /// <summary>
        /// Brushes are parsed once and shared by every converter call.
        /// </summary>
        public static SolidColorBrush インシデント = (SolidColorBrush) BrushConverter.ConvertFrom("#cf2424");
        public static SolidColorBrush 在席 = (SolidColorBrush) BrushConverter.ConvertFrom("#3ea987");
        public static SolidColorBrush 離席 = (SolidColorBrush) BrushConverter.ConvertFrom("#eda12a");
        public static SolidColorBrush 不明 = Brushes.Gray;
        public static SolidColorBrush デフォルト = Brushes.Black;
    }
}
