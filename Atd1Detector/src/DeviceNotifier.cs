/*
 * Exposes the active device plugin through one shared instance so that UI bindings can read it.
 * CurrentPlugin is read from Plugin.Current on every access, and change notices come only through
 * OnPropertyChanged.
 */
using System.ComponentModel;

using Atd1Detector.Properties;

namespace Atd1Detector
{
    /// <summary>
    /// 現在のデバイスプラグインを通知する
    /// </summary>
    public class DeviceNotifier : INotifyPropertyChanged
    {
        public static DeviceNotifier GetInstance()
        {
            return Instance;
        }

        private static DeviceNotifier Instance = new DeviceNotifier();

        public IDevice CurrentPlugin
        {
            get
            {
                return Plugin.Current;
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means a concurrent unsubscribe cannot null it between the
            // check and the call.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
