/*
 * Drives one camera through AForge and throttles its frames. For each kept frame it runs face
 * detection and recognition and feeds a results object whose Status becomes the reported presence
 * status. Start chooses the camera, results model and optional tracker from Settings and begins
 * capture. Stop unhooks frames, waits for the camera, learns from the collected similarities and
 * reports LOST. While the tracker holds a face, results switch to a tracking variant and switch
 * back when it is lost. Frames are handled on the capture's thread, and the displayed image is set
 * through the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AForge.Video;
using AForge.Video.DirectShow;
using Atd1Detector.Properties;
using Atd1Detector.Results;
using Atd1TrackerCpp;
using DetectData;
using WeldaLio;

namespace Atd1Detector
{
    /// <summary>
    /// デフォルトのデバイス。カメラの映像から顔を検出・認証し、在席状態を判定する。
    /// </summary>
    public class DefaultDevice : IDevice
    {
        /// <summary>
        /// Owns the face dictionary at DictionaryPath; its CanRecognize decides whether frames are
        /// recognized or only searched.
        /// </summary>
        private FaceDetector _detector;
        /// <summary>
        /// Replaced on Start and whenever tracking begins or is lost; its Status feeds
        /// RecognizeStatus.
        /// </summary>
        private DefaultDetectResults _results = new DefaultDetectResults();
        /// <summary>
        /// Null when tracking is disabled, in which case Process always adds detection results.
        /// </summary>
        private Atd1Tracker _tracker;
        /// <summary>
        /// Best similarities of certified faces, loaded at construction and saved and learned from
        /// on Stop.
        /// </summary>
        private readonly SimiralitiesForLearning _similarities = new SimiralitiesForLearning();
        private readonly Filter.ClaheFilter _clahe = new Filter.ClaheFilter();
        /// <summary>
        /// Latest non-null detection result. It is written from the frame handler and read by
        /// Faces, CurrentFace and CurrentDictionaryFace.
        /// </summary>
        private DefaultDetectResult _latest;
        /// <summary>
        /// Time of the last processed frame; dropped frames do not move it.
        /// </summary>
        private DateTime _lastFrame = DateTime.MinValue;
        /// <summary>
        /// カメラの状態 (停止中・接続エラー)。null の間は判定結果の状態を返す。
        /// </summary>
        private RecognizeStatuses? _cameraStatus = RecognizeStatuses.LOST;
        /// <summary>
        /// Begins at Stop. Start and RegistFace set it to DETECT or SEARCH, and Process keeps it
        /// current afterwards.
        /// </summary>
        private DetectionMode _mode = DetectionMode.Stop;
        /// <summary>
        /// Key and face of the latest registration; a null Value means that registration failed.
        /// </summary>
        private KeyValuePair<string, BitmapSource> _registFace;
        /// <summary>
        /// Capture resolution asked of the camera. The parameterless Start reuses the last value,
        /// which is 640x480 until one is given.
        /// </summary>
        private System.Drawing.Size _evidenceResolution = new System.Drawing.Size(640, 480);
        private FilterInfo _camera;

        /// <summary>
        /// The data folder is created first so the dictionary and similarity files have a place to
        /// be saved; an existing folder is left as is.
        /// </summary>
        public DefaultDevice()
        {
            Directory.CreateDirectory(DataFolder);
            _detector = new FaceDetector(DictionaryPath);
            _similarities.Load(SimilaritiesPath);
        }

        /// <summary>
        /// 顔辞書と類似度の保存先
        /// </summary>
        private static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Atd1", "Atd1Detector");
        private static string DictionaryPath => Path.Combine(DataFolder, "dictionary.dat");
        private static string SimilaritiesPath => Path.Combine(DataFolder, "similarities.txt");

        #region IDevice

        public string DeviceName => "デフォルト";

        public string CameraDeviceName => _camera?.Name ?? string.Empty;

        public void Start()
        {
            Start(_evidenceResolution);
        }

        /// <summary>
        /// If no camera matches the setting, the status becomes ERROR and capture is not started.
        /// </summary>
        public void Start(System.Drawing.Size evidenceResolution)
        {
            _evidenceResolution = evidenceResolution;
            _camera = DeviceSetting.FindCamera(Settings.Default.Camera);
            if (_camera == null)
            {
                Logging.error("カメラが見つかりません");
                SetCameraStatus(RecognizeStatuses.ERROR);
                return;
            }
            var sets = Settings.Default;
            _results = sets.EnableProbModel ? new ProbModelResults() : new DefaultDetectResults();
            // A restart disposes the previous tracker before building a new one or dropping it.
            _tracker?.Dispose();
            _tracker = sets.EnableTracking ? new Atd1Tracker(sets.TrackingResetHistDistance, sets.TrackingResetSkinRatio, true) : null;
            Video = new VideoCaptureDevice(_camera.MonikerString)
            {
                VideoResolution = DeviceSetting.FindVideoCapabilityies(_camera.MonikerString, evidenceResolution)
            };
            // The frame handler is attached before Start so the first frames are not missed.
            Video.NewFrame += OnNewFrame;
            Video.Start();
            // Clearing the camera status makes RecognizeStatus follow the results from here on.
            SetCameraStatus(null);
            Mode = _detector.CanRecognize ? DetectionMode.DETECT : DetectionMode.SEARCH;
            Logging.info("デバイス開始 : " + _camera.Name);
        }

        public void Stop()
        {
            // Stop before any successful Start does nothing, and no learning takes place.
            if (Video == null) return;
            // Unhooking first keeps further frames from reaching Process while the camera winds
            // down.
            Video.NewFrame -= OnNewFrame;
            Video.SignalToStop();
            Video.WaitForStop();
            // Learning runs after capture has stopped, when no frame handler is adding
            // similarities.
            Learn();
            SetCameraStatus(RecognizeStatuses.LOST);
            Mode = DetectionMode.Stop;
            Logging.info("デバイス停止");
        }

        public bool IsRunning => Video?.IsRunning == true;

        public BitmapSource ImageSource { get; private set; }

        /// <summary>
        /// 設定すると顔を登録し、取得すると登録した特徴IDと顔を返す (失敗したら顔は null)
        /// </summary>
        public KeyValuePair<string, BitmapSource> RegistFace
        {
            get => _registFace;
            set
            {
                // The key is kept even when registration fails, paired with a null face, so a
                // reader can tell the attempt failed.
                _registFace = new KeyValuePair<string, BitmapSource>(value.Key, null);
                if (value.Value != null && _detector.RegistFace(value.Value, 0, out var featureId))
                {
                    _registFace = new KeyValuePair<string, BitmapSource>(featureId, value.Value);
                    OnPropertyChanged("FeatureIds");
                }
                // A registration can change whether recognition is possible, so the mode is worked
                // out again.
                Mode = _detector.CanRecognize ? DetectionMode.DETECT : DetectionMode.SEARCH;
            }
        }

        public bool RemoveFace(string featureId)
        {
            var removed = _detector.RemoveFace(featureId);
            if (removed) OnPropertyChanged("FeatureIds");
            return removed;
        }

        public bool SaveRegists()
        {
            // Similarities are saved first; the return value reports only the dictionary save.
            _similarities.Save(SimilaritiesPath);
            return _detector.SaveDictionary();
        }

        /// <summary>
        /// 顔辞書を消して作り直す
        /// </summary>
        public bool InitRegists()
        {
            if (!_detector.RemoveDictionary()) return false;
            OnPropertyChanged("FeatureIds");
            return true;
        }

        public bool ClearRegists()
        {
            // ToList takes the ids first so that removals do not disturb the enumeration. All
            // stops at the first failed removal, leaving later faces registered, and returns true
            // for an empty list.
            return FeatureIds.ToList().All(RemoveFace);
        }

        public IEnumerable<string> FeatureIds => _detector.RegistFaceIds;

        /// <summary>
        /// 最新のフレームから切り出した一番大きな顔
        /// </summary>
        public BitmapSource CurrentFace
        {
            get
            {
                var latest = _latest;
                // Takes the first DefaultDetectFace. The result is null when no frame has been
                // detected yet or no face of that type is present.
                var face = latest?.Faces.OfType<DefaultDetectFace>().FirstOrDefault();
                return face == null ? null : _detector.GetFaceImage(latest.Target, face);
            }
        }

        /// <summary>
        /// 辞書登録用の顔: 一番大きな顔を上下左右に半分ずつ広げて切り出す
        /// </summary>
        public BitmapSource CurrentDictionaryFace
        {
            get
            {
                var latest = _latest;
                var face = latest?.Faces.FirstOrDefault();
                if (face == null) return null;
                var target = latest.Target;
                // Example: a 100x100 face at (200,150) in a 640x480 frame gives x=150 and y=100.
                // Then w=min(640,350)-150=200 and h=min(480,300)-100=200, a 200x200 crop centred
                // on the face. Near the edges the box is clipped.
                int x = Math.Max(0, face.X - face.Width / 2), y = Math.Max(0, face.Y - face.Height / 2);
                int w = Math.Min(target.PixelWidth, face.X + face.Width * 3 / 2) - x;
                int h = Math.Min(target.PixelHeight, face.Y + face.Height * 3 / 2) - y;
                if (w <= 0 || h <= 0) return null;
                // Three bytes per pixel with stride w*3, as for the Bgr24 frames that
                // ToBitmapSource builds.
                var pixels = new byte[w * h * 3];
                new CroppedBitmap(target, new Int32Rect(x, y, w, h)).CopyPixels(pixels, w * 3, 0);
                // CLAHE is applied to dictionary crops only when DictionaryClaheSetting is on.
                if (Settings.Default.DictionaryClaheSetting) _clahe.Apply(pixels, w, h);
                var image = BitmapSource.Create(w, h, 96, 96, PixelFormats.Bgr24, null, pixels, w * 3);
                // Freezing lets the image be used on threads other than the frame thread that made
                // it.
                image.Freeze();
                return image;
            }
        }

        public IEnumerable<IDetectFace> Faces => _latest?.Faces ?? Enumerable.Empty<IDetectFace>();

        /// <summary>
        /// While the camera is stopped or in error, _cameraStatus overrides the results' status.
        /// </summary>
        public RecognizeStatuses RecognizeStatus => _cameraStatus ?? _results.Status;

        public Window GetPluginSettingWindow(int id = 0)
        {
            switch (id)
            {
                case 0:
                    return new DefaultSettingWindow();
                case 1:
                    return new SimpleSettingWindow();
                case 2:
                    return new DeviceSettingWindow();
                default:
                    return new DetailsSettingWindow();
            }
        }

        /// <summary>
        /// Looks up the configured camera on every call, not the camera currently in use.
        /// </summary>
        public bool CanUse => DeviceSetting.FindCamera(Settings.Default.Camera) != null;

        public string RecognitionStats => _results.ToCsv();

        public DetectionMode Mode
        {
            get => _mode;
            set
            {
                if (_mode == value) return;
                _mode = value;
                OnPropertyChanged("Mode");
            }
        }

        public IDetectResults DetectResults => _results;

        public IDetectResult DetectFaces(BitmapSource source, int timeout = 0, object timestamp = null)
        {
            // Passes true where Process passes its recognize flag, with the caller's timeout and
            // timestamp.
            return _detector.DetectFaces(source, true, false, timeout, timestamp);
        }

        public BitmapSource GetFaceImage(BitmapSource source, IDetectFace detect)
        {
            var face = detect as DefaultDetectFace;
            return face == null ? null : _detector.GetFaceImage(source, face);
        }

        public void ShowDeviceSettingWindow(IntPtr handle)
        {
            var window = new DeviceSettingWindow();
            // The dialog is owned by the given native window handle.
            new WindowInteropHelper(window).Owner = handle;
            // カメラが変わったら開き直す
            if (window.ShowDialog() == true && IsRunning)
            {
                Stop();
                // The restart uses the same resolution and the newly chosen camera.
                Start(_evidenceResolution);
            }
        }

        public bool SetProperties(Dictionary<string, object> values)
        {
            try
            {
                // Each key must be an existing setting. An unknown key or a wrong-typed value
                // throws, and then nothing is saved, although keys set before it stay changed in
                // memory.
                foreach (var value in values)
                {
                    Settings.Default[value.Key] = value.Value;
                }
                Settings.Default.Save();
                return true;
            }
            catch (Exception e)
            {
                Logging.error("設定_失敗 : " + e.Message);
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region 設定画面から使う設定

        public VideoCaptureDevice Video { get; private set; }

        public bool EnableTracking { get => Settings.Default.EnableTracking; set => Save("EnableTracking", value); }

        public bool EnableProbModel { get => Settings.Default.EnableProbModel; set => Save("EnableProbModel", value); }

        /// <summary>
        /// High (早い) ならフレームを半分の大きさにしてから処理する
        /// </summary>
        public Performance ResizePerformance { get; set; } = Performance.Low;

        /// <summary>
        /// High (早い) なら毎秒10フレーム、Low (遅い) なら5フレームを処理する
        /// </summary>
        public Performance FpsPerformance
        {
            // An FPS text that does not parse counts as Low.
            get => Enum.TryParse(Settings.Default.FPS, out Performance performance) ? performance : Performance.Low;
            set => Save("FPS", value.ToString());
        }

        public double MinFaceSimilarity { get => Settings.Default.MinFaceSimilarity; set => Save("MinFaceSimilarity", value); }

        public double MinFaceWidthRate { get => Settings.Default.MinFaceWidthRate; set => Save("MinFaceWidthRate", value); }

        public bool DictionaryClaheSetting { get => Settings.Default.DictionaryClaheSetting; set => Save("DictionaryClaheSetting", value); }

        public bool TargetClaheSetting { get => Settings.Default.TargetClaheSetting; set => Save("TargetClaheSetting", value); }

        public double DetectFaceSkinRatio { get => Settings.Default.DetectFaceSkinRatio; set => Save("DetectFaceSkinRatio", value); }

        /// <summary>
        /// Every setter writes and saves at once. Start reads EnableTracking, so turning tracking
        /// on or off reaches a running device only after a restart.
        /// </summary>
        private static void Save(string name, object value)
        {
            Settings.Default[name] = value;
            Settings.Default.Save();
        }

        #endregion

        #region フレーム処理

        private void SetCameraStatus(RecognizeStatuses? status)
        {
            _cameraStatus = status;
            OnPropertyChanged("RecognizeStatus");
        }

        private void OnNewFrame(object sender, NewFrameEventArgs e)
        {
            var now = DateTime.Now;
            // Example: on High, a frame 80 ms after the last kept one is dropped and one at 120 ms
            // is processed, about 10 per second. Low needs 200 ms.
            if ((now - _lastFrame).TotalMilliseconds < (FpsPerformance == Performance.High ? 100 : 200)) return;
            _lastFrame = now;
            // A failed frame is logged and skipped, so later frames are still processed.
            try
            {
                Process(ToBitmapSource(e.Frame), now);
            }
            catch (Exception ex)
            {
                Logging.error("フレーム処理_失敗 : " + ex.Message);
            }
        }

        private static BitmapSource ToBitmapSource(System.Drawing.Bitmap frame)
        {
            var rect = new System.Drawing.Rectangle(0, 0, frame.Width, frame.Height);
            // Format24bppRgb stores bytes in B, G, R order, which matches PixelFormats.Bgr24.
            var data = frame.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            try
            {
                // The buffer size is the stride times the height. The finally block unlocks the
                // bits even if Create throws.
                var source = BitmapSource.Create(frame.Width, frame.Height, 96, 96, PixelFormats.Bgr24, null,
                    data.Scan0, data.Stride * frame.Height, data.Stride);
                source.Freeze();
                return source;
            }
            finally
            {
                frame.UnlockBits(data);
            }
        }

        /// <summary>
        /// 1フレームの処理: 顔を検出・認証し、追跡が続いていれば追跡結果を、そうでなければ検出結果を
        /// 判定に加える。撮影・登録中は検出だけ行う。
        /// </summary>
        private void Process(BitmapSource source, DateTime timestamp)
        {
            if (ResizePerformance == Performance.High)
            {
                // Halves each side, for example 640x480 to 320x240, before detection.
                source = new TransformedBitmap(source, new ScaleTransform(0.5, 0.5));
                source.Freeze();
            }
            // 画面には UI スレッドが持つ凍結していない複製を出す (撮影画面はその Dispatcher で複製する)。検出はこのフレームで行う
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                ImageSource = source.Clone();
                OnPropertyChanged("ImageSource");
            }));

            // During CAPTURE or REGIST, faces are found for the capture screens but not recognized
            // or judged.
            var taking = Mode == DetectionMode.CAPTURE || Mode == DetectionMode.REGIST;
            var recognize = !taking && _detector.CanRecognize;
            var result = _detector.DetectFaces(source, recognize, false, 0, timestamp);
            // With a null result the frame is ignored and _latest keeps the previous result.
            if (result == null) return;
            _latest = result;
            OnPropertyChanged("Faces");
            if (taking) return;
            // Without recognition no status can be judged, so the device stays in SEARCH.
            if (!recognize)
            {
                Mode = DetectionMode.SEARCH;
                return;
            }

            // The old status is kept so that RecognizeStatus is raised only when this frame
            // changes it.
            var prev = _results.Status;
            if (_tracker != null && Track(result))
            {
                Mode = DetectionMode.TRACKING;
            }
            else
            {
                _results.Enqueue(result);
                Mode = DetectionMode.DETECT;
            }
            // Each certified face adds its highest similarity over the registered faces to the
            // learning data.
            foreach (var face in result.Faces.Where(f => f.Certified))
            {
                // 類似度1はベータ分布の学習で log(0) になるため、ProbModelResults と同じく 0.999 とする
                _similarities.EnQueue(Math.Min(face.Similarities.Values.Max(), 0.999));
            }
            if (_results.Status != prev) OnPropertyChanged("RecognizeStatus");
        }

        /// <summary>
        /// 追跡中なら追跡を進めて結果を加える。見失っていれば、追跡用の類似度を超える顔が一つだけ
        /// 映っていて肌色率が足りるときに追跡を始める。
        /// </summary>
        private bool Track(DefaultDetectResult result)
        {
            var target = result.Target;
            // The frame is copied out as packed Bgr24 bytes, three per pixel, for the tracker.
            int w = target.PixelWidth, h = target.PixelHeight;
            var pixels = new byte[w * h * 3];
            target.CopyPixels(pixels, w * 3, 0);
            if (_tracker.Track(pixels, w, h, result.TimeStamp))
            {
                // 追跡している間は、今の結果から作った追跡用の判定に切り替える
                if (!(_results is TrackingDetectResults)) _results = new TrackingDetectResults(_results);
                // For this frame, both the wrapped detection result and the tracker's own result
                // are added.
                _results.Enqueue(new TrackingDetectResult(result));
                _results.Enqueue(_tracker.Result);
                return true;
            }
            // 見失ったら設定の判定に戻す (追跡の結果は除かれる)
            if (_results is TrackingDetectResults) _results = Settings.Default.EnableProbModel ? new ProbModelResults(_results) : new DefaultDetectResults(_results);
            var faces = result.Faces.ToList();
            // Tracking starts only when exactly one face is present and its similarity to some
            // registered face exceeds MinTrackingSimilarity; two faces never start it.
            if (faces.Count == 1 && faces[0].Similarities.Values.Any(s => s > Settings.Default.MinTrackingSimilarity))
            {
                var rect = new System.Drawing.Rectangle(faces[0].X, faces[0].Y, faces[0].Width, faces[0].Height);
                // The face box must also reach DetectFaceSkinRatio in skin share before the
                // tracker is started on it.
                if (Atd1Tracker.SkinRatio(pixels, w, h, rect) >= Settings.Default.DetectFaceSkinRatio)
                {
                    _tracker.Start(pixels, w, h, rect);
                }
            }
            // Returns false even when tracking has just started, so this frame still counts as a
            // detection result.
            return false;
        }

        /// <summary>
        /// 認証できた顔の類似度を保存し、その分布を本人用のベータ分布として学習する
        /// </summary>
        private void Learn()
        {
            // Similarities are saved even when there are none, before learning is tried.
            _similarities.Save(SimilaritiesPath);
            // With no values, learning is skipped and the stored alpha and beta stay unchanged.
            if (!_similarities.GetQueueByArray().Any()) return;
            try
            {
                // The first parameter is stored as PrivateExistAlpha and the second as
                // PrivateExistBeta. A learning failure is logged and leaves the settings
                // unchanged.
                var param = _similarities.Learning();
                Settings.Default.PrivateExistAlpha = param[0];
                Settings.Default.PrivateExistBeta = param[1];
                Settings.Default.Save();
            }
            catch (Exception e)
            {
                Logging.error("類似度学習_失敗 : " + e.Message);
            }
        }

        #endregion
    }
}
