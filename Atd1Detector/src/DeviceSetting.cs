/*
 * Picks AForge DirectShow capture formats and camera devices. FindVideoCapabilityies tries a chain
 * of fallbacks: exact size, then same aspect ratio, then at least the requested pixel count, then
 * the widest format. ToSize turns a "WxH" setting into a Size and defaults to 640x480. FindCamera
 * finds a device by moniker string and otherwise falls back to the first device with a non-empty
 * moniker. FilterInfoComparer treats two devices as equal when their monikers match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AForge.Video.DirectShow;
using System.Drawing;
using WeldaLio;

namespace Atd1Detector
{
	public class DeviceSetting
	{
		public static VideoCapabilities FindVideoCapabilityies(string camera, string resolution)
		{
			// Parsing goes through ToSize, so a malformed resolution string searches for 640x480.
			return FindVideoCapabilityies(camera, ToSize(resolution));
		}
		public static VideoCapabilities FindVideoCapabilityies(string camera, Size size)
		{
			var cd = new VideoCaptureDevice(camera);

			// A device that reports no formats yields null instead of a guessed format.
			if (!cd.VideoCapabilities.Any())
			{
				return null;
			}

			var videoCapabilities = cd.VideoCapabilities.Where(a => a.FrameSize == size);
			if (videoCapabilities.Any())
			{
				return videoCapabilities.OrderByDescending(a => a.MaximumFrameRate).First();
			}

			// The ratio test below is exact double equality; a 1280x720 request matches 1920x1080
			// because both divide to the same double.
			var aspect = (double)size.Width / size.Height;

			videoCapabilities = cd.VideoCapabilities.Where(a => a.FrameSize.Width / (double)a.FrameSize.Height == aspect);
			if (videoCapabilities.Any())
			{
				var isMoreWidth = videoCapabilities.Where(a => a.FrameSize.Width >= size.Width);
				if (isMoreWidth.Any())
				{
					// Among same-ratio formats at least as wide as requested, the highest frame
					// rate wins, and ties go to the smallest width, e.g. 1920x1080 over 2560x1440.
					return isMoreWidth.OrderByDescending(a => a.MaximumFrameRate).ThenBy(a => a.FrameSize.Width).First();
				}

				// Here every same-ratio format is narrower than requested, so ties on frame rate
				// go to the largest one.
				return videoCapabilities.OrderByDescending(a => a.MaximumFrameRate).ThenByDescending(a => a.FrameSize.Width).First();
			}
			// Area fallback: a 640x480 request needs at least 307200 pixels; the fastest format
			// wins, and ties go to the area closest to that count.
			var reso = size.Width * size.Height;
			videoCapabilities = cd.VideoCapabilities.Where(a => a.FrameSize.Width * a.FrameSize.Height >= reso);
			if (videoCapabilities.Any())
			{
				return
					videoCapabilities.OrderByDescending(a => a.MaximumFrameRate)
						.ThenBy(a => Math.Abs(a.FrameSize.Width * a.FrameSize.Height - reso))
						.First();
			}

			return cd.VideoCapabilities.OrderByDescending(a => a.FrameSize.Width).ThenByDescending(a => a.FrameSize.Width * a.FrameSize.Height).FirstOrDefault();
		}

		public static Size ToSize(string resolution)
		{
			// "1280x720" gives 1280 and 720, and any further parts are ignored. A string without
			// 'x' sets w but leaves h at 0, which the zero check below turns into 640x480.
			var reso = resolution.Split('x');
			var w = 0;
			var h = 0;

			try
			{
				w = int.Parse(reso[0]);
				h = int.Parse(reso[1]);

			}
			catch (FormatException e)
			{
			    Logging.error("解像度設定が不正確です.: " + e);
			}
			catch (IndexOutOfRangeException e)
			{
			    Logging.error("解像度設定が不正確です.: " + e);
			}
			if (w == 0 || h == 0)
			{
				w = 640;
				h = 480;
			}
			return new Size(w, h);
		}

		public static FilterInfo FindCamera(string monikerString)
		{
			// Video input devices are enumerated again on every call.
			var fic = new FilterInfoCollection(FilterCategory.VideoInputDevice);

			if (fic.Count > 0)
			{
				var f = fic.OfType<FilterInfo>();
				var fi = f.FirstOrDefault(a => a.MonikerString.Equals(monikerString));
				if (fi != null)
				{
					//変更前と同じ場合
					return fi;
				}

                //本体が見つからなかった時は先頭のデバイスを返す
				foreach (var filterInfo in f)
				{
					// Entries with an empty moniker are skipped; null is returned when no device
					// qualifies.
					if (!filterInfo.MonikerString.Equals(string.Empty))
						return filterInfo;
				}
			}
			return null;
		}
	}
	/// <summary>
	/// Two nulls are equal; a null and a non-null are not.
	/// </summary>
	internal class FilterInfoComparer : IEqualityComparer<FilterInfo>
	{
		public bool Equals(FilterInfo x, FilterInfo y)
		{
			if (x != null && y != null)
			{
				return x.MonikerString.Equals(y.MonikerString);
			}
			return x == null && y == null;
		}

		public int GetHashCode(FilterInfo obj)
		{
			return obj.MonikerString.GetHashCode();
		}
	}
}
