// Stand-in for AForge.Video.DirectShow (not served): one camera, the folder named by the
// environment variable ATD1_CAMERA_FOLDER, whose image files (png, jpg, bmp, by name) are its
// frames, shown over and over at the chosen frame rate.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using AForge.Video;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString)
        {
            MonikerString = monikerString;
            // Here the name is the folder's last path segment, while AForge reads the device's
            // friendly name through the moniker.
            Name = Path.GetFileName(monikerString.TrimEnd(Path.DirectorySeparatorChar));
        }

        public string Name { get; }
        public string MonikerString { get; }
    }

    public class FilterInfoCollection : ReadOnlyCollectionBase
    {
        public FilterInfoCollection(Guid category)
        {
            var folder = Environment.GetEnvironmentVariable("ATD1_CAMERA_FOLDER");
            if (category == FilterCategory.VideoInputDevice && !string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                InnerList.Add(new FilterInfo(Path.GetFullPath(folder)));
        }
    }

    public class VideoCapabilities
    {
        internal VideoCapabilities(Size frameSize, int maximumFrameRate)
        {
            FrameSize = frameSize;
            MaximumFrameRate = maximumFrameRate;
        }

        public Size FrameSize { get; }
        public int MaximumFrameRate { get; }
    }

    public class VideoCaptureDevice
    {
        private Thread _thread;
        private volatile bool _stop;

        public VideoCaptureDevice(string deviceMoniker)
        {
            Source = deviceMoniker;
        }

        public event NewFrameEventHandler NewFrame;

        public string Source { get; }

        public VideoCapabilities VideoResolution { get; set; }

        public bool IsRunning => _thread != null && _thread.IsAlive;

        private string[] Files =>
            Directory.Exists(Source)
                ? Directory.GetFiles(Source).Where(f => new[] { ".png", ".jpg", ".jpeg", ".bmp" }.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => f, StringComparer.Ordinal).ToArray()
                : new string[0];

        /// <summary>The size of the first frame, at up to 30 frames a second.</summary>
        public VideoCapabilities[] VideoCapabilities
        {
            get
            {
                var first = Files.FirstOrDefault();
                if (first == null) return new VideoCapabilities[0];
                using (var image = Image.FromFile(first))
                    return new[] { new VideoCapabilities(image.Size, 30) };
            }
        }

        public void Start()
        {
            if (IsRunning) return;
            _stop = false;
            _thread = new Thread(Run) { IsBackground = true, Name = "camera" };
            _thread.Start();
        }

        public void SignalToStop()
        {
            _stop = true;
        }

        public void WaitForStop()
        {
            _thread?.Join();
        }

        private void Run()
        {
            var files = Files;
            // Pacing here is a fixed sleep after each image is loaded and delivered, so the actual
            // rate falls below the chosen one; AForge delivers frames as the device produces them.
            var interval = 1000 / Math.Max(1, VideoResolution?.MaximumFrameRate ?? 30);
            for (var i = 0; !_stop && files.Length > 0; i = (i + 1) % files.Length)
            {
                using (var frame = new Bitmap(files[i]))
                {
                    NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                }
                Thread.Sleep(interval);
            }
        }
    }
}
