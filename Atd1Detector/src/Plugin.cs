/*
 * Keeps a name-keyed device registry and a shared Current device. SetDevice stops every other
 * running device, then makes the named or current device Current and raises a CurrentPlugin change
 * notification. StartDevice calls SetDevice and then starts that device only if it is not already
 * running. StopDevice stops Current.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Atd1Detector
{
    public static class Plugin
	{
		/// <summary>
		///     現在登録されているデバイス
		/// </summary>
        internal static IDevice Current;      

		/// <summary>
		/// すべてのデバイス
		/// </summary>
		private static readonly Dictionary<string, IDevice> Devices;

		/// <summary>
		/// The static constructor runs before any member is used, so the registry is filled before
		/// the first lookup.
		/// </summary>
		static Plugin()
		{
			Devices = new Dictionary<string, IDevice>();
			FindDevices();
		}

		#region Public Methods

		/// <summary>
		///     デバイスの取得
		/// </summary>
		/// <param name="name">null => current.</param>
		public static IDevice GetDevice(string name = null)
		{
			IDevice device = null;
			// An empty or unknown name falls back to Current instead of null; Current is lazily
			// set to the first registered device.
			if (!string.IsNullOrEmpty(name) && Devices.ContainsKey(name))
				device = Devices[name];
			else
			{
				if (Current == null) Current = Devices.First().Value;
				device = Current;
			}
			return device;
		}

		/// <summary>
		///     カレントの設定
		/// </summary>
		public static IDevice SetDevice(string name = null)
		{
			// With a null name no device's name matches, so every running device is stopped,
			// including Current; GetDevice(null) then returns Current.
			foreach (var d in Devices.Values.Where(d => d.DeviceName != name).Where(d => d.IsRunning))
			{
				d.Stop();
			}
			var device = GetDevice(name);
			if (device != null)
			{
				Current = device;
				DeviceNotifier.GetInstance().OnPropertyChanged("CurrentPlugin");
			}
			return device;
		}

		/// <summary>
		///     デバイス開始
		/// </summary>
		/// <param name="name">null => current.</param>
		/// <returns>IDevice</returns>
		public static IDevice StartDevice(string name)
		{
			var device = SetDevice(name);
			// A device that is already running is not started again.
			if (device != null && !device.IsRunning)
			{
				device.Start();
			}
			return device;
		}

		/// <summary>
		///     デバイス開始
		/// </summary>
		/// <param name="name">null => current.</param>
		/// <returns>IDevice</returns>
		public static IDevice StartDevice(string name, Size evidenceResolution)
		{
			var device = SetDevice(name);
			if (device != null && !device.IsRunning)
			{
				device.Start(evidenceResolution);
			}
			return device;
		}

		/// <summary>
		///     デバイスの停止
		/// </summary>
		/// <returns>IDevice</returns>
		public static IDevice StopDevice()
		{
			IDevice device = GetDevice();
			device?.Stop();
			return device;
		}

		/// <summary>
		///     デバイス名称の取得
		/// </summary>
		public static Dictionary<string, IDevice>.KeyCollection GetDevicesName()
		{
			// Returns the registry's live key collection, not a copy.
			return Devices.Keys;
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		///     デバイスのクラスの初期化
		/// </summary>
		private static void FindDevices()
		{
			//フィルタプラグインコンストラクタ(種類が増えたらここに記述する)
			var @default = new DefaultDevice();
			//フィルタプラグインを登録
			Devices.Add(@default.DeviceName, @default);
		}

		#endregion Private Methods
	}
}
