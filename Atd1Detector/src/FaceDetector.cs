/*
 * Wraps a face-recognition library instance so that WPF bitmaps can be used to detect faces, enrol
 * them, delete them and match them, and maps simple level choices onto application settings.
 * FaceDetector initializes the library from a dictionary path and detection parameters that stay
 * in memory and can be changed. Most of its library calls run under one static lock shared by
 * every detector. DetectFaces converts the image to Bgr24 and may equalize it with a shared CLAHE
 * filter. It then detects faces, drops small or overlapped ones, matches the rest against enrolled
 * faces and raises OnRecognized. The Level classes read their value from settings when constructed
 * and write derived thresholds back whenever Value is set.
 */
using Atd1Detector.Properties;
using Atd1Detector.Results;
using WeldaLio;
using DetectData;
using FRSDKWrapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Atd1Detector
{
    public class FaceDetector : IDisposable
    {

        /// <summary>
        /// Because the field is static, this is one lock for the whole process rather than one per
        /// detector. Each wait on it goes through Monitor.TryEnter, and a false result makes the
        /// caller return null or false, or simply return in Dispose.
        /// </summary>
        private static volatile object _locked = new object();
        /// <summary>
        /// Shared by all detectors. ToClaheImage is only reached from DetectFaces while the lock is
        /// held.
        /// </summary>
        private static readonly Filter.ClaheFilter _clahe = new Filter.ClaheFilter();

        /// <summary>
        /// Kept so that ReConstructor and RemoveDictionary can initialize again with the same
        /// settings. The property setters change its detect parameters in place, and wDetectFace
        /// and wRegisterFaceData receive them on every call, so changes apply from the next call.
        /// </summary>
        private wParameter _initParameter;
        /// <summary>
        /// Set by DetectFaces under the lock just before OnRecognized is raised, so handlers can
        /// read the newest result here.
        /// </summary>
        public DefaultDetectResult Result { get; set; }
        public event EventHandler OnRecognized;

        private wFaceRecognition _frInstance { get; set; }
        
        private wDetectParameter _detectParameter => _initParameter.Parameter.DetectParameter;
        public string DictionaryPath => _initParameter.Path;
        public int MinFaceWidth
        {
            get
            {
                return _detectParameter.MinFaceWidth;
            }
            set
            {
                _detectParameter.MinFaceWidth = value;
            }
        }
        /// <summary>
        /// Converts between the two enums by numeric value and uses the same Level field as
        /// DetectionSensitivity.
        /// </summary>
        public DetectSensitivityLevel SensitibityLevel { set => _initParameter.Parameter.DetectParameter.Level = (wDetectionSensitivity)value; get => (DetectSensitivityLevel)_initParameter.Parameter.DetectParameter.Level; }
        public bool CanDetect => true;
        public bool CanRegist => true;
        /// <summary>
        /// Asks the library on every read, through RegistFaceIds and wGetAllRegistrations.
        /// </summary>
        public bool CanRecognize => RegistFaceCount > 0;
        public int RegistFaceCount => RegistFaceIds.Count();
        public IEnumerable<string> RegistFaceIds
        {
            get
            {
                wRegistration[] regs;
                // On failure the library is re-initialized on the same dictionary file; the
                // failed call leaves regs empty.
                wERROR_CODE err = _frInstance.wGetAllRegistrations(out regs);
                if (!err.IsSuccess())
                {
                    Logging.error("特徴データ取得_失敗：" + err.category.ToString() + ", " + err.Code.ToString());
                    this.ReConstructor();
                }
                // Select is lazy, so each Uuid is read only when the sequence is enumerated, and
                // Count does that.
                return regs.Select(r => r.Uuid);
            }
        }
        

        #region Constructors

        public int DetectionSensitivity {
            get => (int)_initParameter.Parameter.DetectParameter.Level;
            // Enum.ToObject does not check that the value is a defined member, so any int is
            // stored as it is.
            set => _initParameter.Parameter.DetectParameter.Level = (wDetectionSensitivity)Enum.ToObject(typeof(wDetectionSensitivity), value);
        }

        public FaceDetector(string dictionaryPath)
        {
            _initParameter = new wParameter
            {
                Path = dictionaryPath,
                Parameter = new wFaceDetectParameter
                {
                    TrackEnable = false,
                    DetectParameter = new wDetectParameter
                    {
                        Level = wDetectionSensitivity.STANDARD,
                        MinFaceWidth = 40,
                        MaxFaceWidth = -1,
                    }
                }
            };
            // Detection starts with tracking disabled, STANDARD sensitivity and a minimum face
            // width of 40.
            _frInstance = new wFaceRecognition();
            _frInstance.wInitialize(_initParameter);
            // An empty handler keeps one subscriber on the event at all times. ReConstructor
            // removes it and adds it again, so exactly one copy stays attached.
            OnRecognized += OnDoDefault;
        }

        /// <summary>
        /// Rebuilds the library instance with the same parameters on the same dictionary file, so
        /// the enrolled faces are kept.
        /// </summary>
        private void ReConstructor()
        {
            OnRecognized -= OnDoDefault;
            // Dispose terminates the old instance under the lock. The new instance below is
            // created after Dispose has released the lock.
            this.Dispose();
            _frInstance = new wFaceRecognition();
            _frInstance.wInitialize(_initParameter);
            OnRecognized += OnDoDefault;
        }


        #endregion

        #region Methods

        /// <summary>
        /// Terminates the instance and sets it to null while holding the lock, waiting as long as
        /// needed. A second call finds null and does nothing, and a failed termination is only
        /// logged.
        /// </summary>
        public void Dispose()
        {if (!Monitor.TryEnter(_locked, Timeout.Infinite)) return;
            try { 
                if (_frInstance != null)
                {
                    wERROR_CODE err = _frInstance.wTerminate();
                    if (!err.IsSuccess())
                        Logging.error(err.ToString());
                    _frInstance = null;
                }
            }
            finally
            {
                Monitor.Exit(_locked);
            }
        }

        private static void OnDoDefault(object sender, EventArgs e) { }

        /// <summary>
        /// The library writes the dictionary file at every enrolment and deletion, so with faces
        /// enrolled this reports success once the lock is free within 10 seconds.
        /// </summary>
        public bool SaveDictionary()
        {
            if (!CanRecognize) return false;
            // Taking the lock and releasing it straight away only waits for a running locked call
            // to finish.
            if (!Monitor.TryEnter(_locked, 10000)) return false;
            Monitor.Exit(_locked);
            return true;
        }

        public bool RemoveDictionary()
        {
            // The library instance is terminated before the file is deleted and initialized
            // again afterwards, on an empty dictionary once the file is gone.
            this.Dispose();
            if (!Monitor.TryEnter(_locked, Timeout.Infinite)) return false;
            try
            {
                if (File.Exists(DictionaryPath))
                {
                    try
                    {
                        File.Delete(DictionaryPath);
                    }
                    catch (Exception e)
                    {
                        Logging.error(e.Message);
                        // The finally block still runs after this return, so the library is
                        // initialized again on the file that could not be deleted.
                        return false;
                    }
                }
            }
            finally
            {
                // Runs on both the success path and the failure path, so the detector always ends
                // with a live instance.
                _frInstance = new wFaceRecognition();
                _frInstance.wInitialize(_initParameter);
                Monitor.Exit(_locked);
            }
            return true;
        }
        /// <summary>
        /// Uses one bitmap both as the stored evidence and as the image for detection and matching.
        /// </summary>
        public DefaultDetectResult DetectFaces(BitmapSource source, bool recognize = true, bool blink = false,
            int timeout = 0, object timestamp = null)
         => this.DetectFaces(source, source, recognize, blink, timeout, timestamp);

        /// <summary>
        /// Returns null when either image is null or when the lock is not taken within timeout
        /// milliseconds. With a timeout of 0 it makes one try and does not wait.
        /// </summary>
        public DefaultDetectResult DetectFaces(BitmapSource evidence, BitmapSource target,
            bool recognize = true, bool blink = true, int timeout = 0, object timestamp = null)
        {
            if (evidence == null || target == null) return null;
            if (!Monitor.TryEnter(_locked, timeout)) return null;
            try
            {
                // Only the target is converted. DetectEventArgs and ToClaheImage copy it as 3
                // bytes per pixel, while evidence is stored in its original format.
                if (target.Format != PixelFormats.Bgr24)
                    target = new FormatConvertedBitmap(target, PixelFormats.Bgr24, null, 0);

                DefaultDetectResult result = new DefaultDetectResult(null)
                {
                    TimeStamp = timestamp is DateTime ? (DateTime)timestamp : DateTime.Now,
                    Source = evidence,
                    Target = target
                };

                // The equalized image is used only for detection. Matching further down uses the
                // target without equalization.
                var detected = Settings.Default.TargetClaheSetting ? ToClaheImage(target) : target;
                DetectEventArgs ea = new DetectEventArgs(result.Target);

                // The returned bool is not checked, so a failed detection still returns a result
                // object whose Faces this call did not assign.
                this.DetectFacesFromLibrary(detected, target, recognize, blink, ref result);

                this.Result = result;
                // Handlers run on the calling thread while the lock is still held. Monitor is
                // reentrant, so a handler on the same thread can call back into this detector.
                this.OnRecognized?.Invoke(this, ea);
                return result;
            }
            finally
            {
                Monitor.Exit(_locked);
            }
        }

        /// <summary>
        /// Detects faces in detection, filters them and writes them to result.Faces, then
        /// optionally matches them against the enrolment dictionary using recognition. It returns
        /// false only when a library call fails.
        /// </summary>
        private bool DetectFacesFromLibrary(BitmapSource detection, BitmapSource recognition,
            bool recognize, bool blink, ref DefaultDetectResult result)
        {
            if (!CanDetect || detection == null || recognition == null) return false;


            IList<DefaultDetectFace> faceResult = new List<DefaultDetectFace>();
            wDetectResult[] detectFaces;
            wERROR_CODE err;

            using (var input = BitmapSourceToFRSDKImage(detection))
            {
                err = _frInstance.wDetectFace(input, _initParameter.Parameter.DetectParameter, out detectFaces);
                if (!err.IsSuccess())
                {
                    Logging.error("顔検出_失敗：" + err.category.ToString() + ", " + err.Code.ToString());
                    return false;
                }
                else if (detectFaces.Length == 0)
                {
                    // When no face is found, true is returned and result.Faces is left unassigned.
                    return true;
                }
                for (int i = 0; i < detectFaces.Length; i++)
                {
                    DefaultDetectFace face = new DefaultDetectFace(detectFaces[i], null);
                    faceResult.Add(face);
                }
                double widthRate = Settings.Default.MinFaceWidthRate;
                // A face is kept only if its width is strictly greater than the image width times
                // the rate. For example, with a 640-pixel image and a rate of 0.1, only faces
                // wider than 64 pixels remain.
                faceResult = faceResult.Where(f => f.Width > detection.PixelWidth * widthRate).ToList();
                if (faceResult.Count() > 1)
                {
                    faceResult = faceResult.OrderByDescending(f => f.Width).ToList();
                    HashSet<DefaultDetectFace> overlapped = new HashSet<DefaultDetectFace>();

                    // Every ordered pair is checked. When fa is strictly wider, fb is dropped if
                    // their rectangles intersect or if fb lies in the cone below fa. Faces of
                    // equal width never remove each other.
                    foreach (var fa in faceResult)
                    {
                        foreach (var fb in faceResult)
                        {
                            if (fa.Width <= fb.Width) continue;
                            if (IsOverlapped(fa, fb) || IsBodyOverlapped(fa, fb))
                                overlapped.Add(fb);
                        }
                    }
                    faceResult = faceResult.Except(overlapped).ToList();
                }
                result.Faces = faceResult;

            }
            // Recognition is skipped when it is not requested or when filtering left no faces.
            if (!recognize || faceResult.Count() == 0) return true;

            using (var target = BitmapSourceToFRSDKImage(recognition))
            {
                // The candidate count is capped at one, and below only the first Data entry of
                // each match is read.
                wSimilarityParameter param = new wSimilarityParameter { MaxItemCnt = 1 };

                var faces = faceResult.Select(f => f._detection).ToArray();

                wMatchingResult[] matchingResults;
                err = _frInstance.wGetSimilarity(target, faces,
                         param, out matchingResults);

                // A result is accepted only if there is exactly one matching result for each face
                // that was sent.
                if (!err.IsSuccess() || matchingResults.Length != faces.Length)
                {
                    Logging.error("認証_失敗：" + err.category.ToString() + ", " + err.Code.ToString());
                    return false;
                }

                foreach (var face in faceResult)
                {
                    // Results are paired with faces by equal Face values, not by position in the
                    // array.
                    var match = matchingResults.FirstOrDefault(m => m.Face.Equals(face._detection.Face));
                    if (match == null) continue;
                    var data = match.Data.FirstOrDefault();
                    if (data == null) continue;

                    var featureId = data.Registration.Uuid;
                    // The library score is divided by 1000; for example, a score of 812 becomes
                    // 0.812.
                    var similarity = data.SimilarityScore / 1000.0;
                    face.Similarities.Add(featureId, similarity);
                    Logging.debug(
                        string.Format("認証結果 : width={0}, confidence={1}, angle={2}, similarity={3}",
                                      face.Width.ToString("F"), face.Confidence, face.Roll.ToString("F"),
                                      similarity));
                }
            }
            return true;
        }


        /// <summary>
        /// Cuts the detected face region out of source through the library and returns it as a
        /// frozen bitmap, or null if the lock, the conversion or the trim fails.
        /// </summary>
        public BitmapSource GetFaceImage(BitmapSource source, DefaultDetectFace face)
        {
            // Takes the same lock as detection and enrolment.
            if (!Monitor.TryEnter(_locked, Timeout.Infinite)) return null;
            try
            {
                using (var sourceImage = BitmapSourceToFRSDKImage(source))
                {
                    var err = _frInstance.wTrimImage(sourceImage, face._detection.Face, out wImage trimImage);
                    // The using statement disposes of the trimmed image on both the error path and
                    // the success path.
                    using (trimImage)
                    {
                        if (!err.IsSuccess())
                        {
                            Logging.error("顔画像抽出_失敗：" + err.category.ToString() + ", " + err.Code.ToString());
                            return null;
                        }
                        // The conversion happens before trimImage is disposed, and it copies
                        // nothing but the reference to ImageData.
                        return FRSDKImageToBitmapSource(trimImage);
                    }
                }
            }
            finally
            {
                Monitor.Exit(_locked);
            }
        }

        /// <summary>
        /// A null source or a negative personalId is refused before the lock is taken. featureId is
        /// null on every path that returns false.
        /// </summary>
        public bool RegistFace(BitmapSource source, int personalId, out string featureId)
        {
            featureId = null;
            if (source == null || personalId < 0) return false;
            if (!Monitor.TryEnter(_locked, Timeout.Infinite)) return false;

            try
            {

                using (var target = BitmapSourceToFRSDKImage(source))
                {
                    // The library detects the face in the image with the current detect parameters
                    // and stores it under personalId. The returned Uuid is the key used later by
                    // RemoveFace and matching.
                    var err = _frInstance.wRegisterFaceData(target, _initParameter.Parameter.DetectParameter,
                        personalId, out wRegisterResult regResult);
                    if (!err.IsSuccess())
                    {
                        Logging.error("個人辞書登録_失敗 : " + err.category.ToString() + ", " + err.Code.ToString());
                        return false;
                    }
                    featureId = regResult.Registration.Uuid;
                    Logging.debug(string.Format("個人辞書登録_成功 : グループID={0}, 個人ID={1}",
                                                regResult.Registration.GroupId, regResult.Registration.Uuid));
                }
            }
            finally
            {
                Monitor.Exit(_locked);
            }

            return true;
        }

        public bool RemoveFace(string featureId)
        {
            if (featureId == null)
                return false;
            if (!Monitor.TryEnter(_locked, Timeout.Infinite)) return false;
            try
            {
                // The return value is only whether the library reports success for this Uuid.
                return _frInstance.wDeleteFaceData(featureId).IsSuccess();
            }
            finally
            {
                Monitor.Exit(_locked);
            }
        }

        /// <summary>
        /// Produces a packed 3-byte BGR buffer with no row padding. For example, an image 100
        /// pixels wide gives a stride of 300 and a buffer of 300 times its height. Any exception is
        /// logged and null is returned.
        /// </summary>
        internal static wImage BitmapSourceToFRSDKImage(BitmapSource source)
        {
            wImage _input = null;
            try
            {
                if (source.Format != PixelFormats.Bgr24)
                    source = new FormatConvertedBitmap(source, PixelFormats.Bgr24, null, 0);

                var bytes = new byte[source.PixelWidth * source.PixelHeight * (source.Format.BitsPerPixel / 8)];
                source.CopyPixels(bytes, source.PixelWidth * (source.Format.BitsPerPixel / 8), 0);
                _input = new wImage()
                {
                    Width = source.PixelWidth,
                    Height = source.PixelHeight,
                    ImageData = bytes,
                    BytesPerPixel = 3
                };
            }
            catch (Exception e)
            {
                Logging.error(e.Message);
            }
            return _input;
        }

        /// <summary>
        /// A single byte per pixel is read as Gray8 and any other size as Bgr24, at 96 DPI with
        /// stride equal to width times bytes per pixel. The result is frozen so that other threads
        /// can read it.
        /// </summary>
        internal static BitmapSource FRSDKImageToBitmapSource(wImage source)
        {
            try
            {
                if (source.ImageData.Length == 0) return null;
                var bytes = source.ImageData;
                PixelFormat format = source.BytesPerPixel == 1 ? PixelFormats.Gray8 : PixelFormats.Bgr24;

                var bitmap =  BitmapSource.Create(source.Width, source.Height, 96, 96,
                    format, null, bytes, source.Width * (source.BytesPerPixel));
                if (bitmap.CanFreeze) bitmap.Freeze();
                return bitmap;
            }
            catch (Exception e)
            {
                Logging.error(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Tests whether the two rectangles overlap strictly. For a at (0,0) with size 100×100, b
        /// at (90,50) with size 40×40 gives sx=90 and sy=50, so it overlaps; b at (100,0) gives
        /// sx=100, which is not less than 100, so rectangles that only touch do not count.
        /// </summary>
        private static bool IsOverlapped(IDetectFace a, IDetectFace b)
        {
            var ar = a.Rectangle;
            var br = b.Rectangle;
            int sx = br.X - ar.X;
            int sy = br.Y - ar.Y;
            if (-br.Width < sx && sx < ar.Width && -br.Height < sy && sy < ar.Height)
                return true;
            else
                return false;
        }

        /// <summary>
        /// True when b's center is lower than a's by more than their horizontal distance, which is
        /// a 45° cone opening toward larger Y. For a at (100,100) and b at (130,150), 100+30=130 is
        /// less than 150, so it is true.
        /// </summary>
        private static bool IsBodyOverlapped(IDetectFace a, IDetectFace b)
        {
            return (a.Center.Y + Math.Abs(a.Center.X - b.Center.X)) < b.Center.Y;
        }

        private static BitmapSource ToClaheImage(BitmapSource source)
        {
            // Copies the source into a new bitmap so that the input is left unchanged. The buffer
            // below assumes 3 bytes per pixel, which DetectFaces ensures by converting to Bgr24.
            var target = new WriteableBitmap(source);
            // Pixel counts, whatever the DPI.
            int w = target.PixelWidth;
            int h = target.PixelHeight;
            byte[] b = new byte[w * h * 3];
            target.CopyPixels(b, w * 3, 0);
            // The filter works on the byte array in place, and the array is then written back over
            // the whole image.
            _clahe.Apply(b, w, h);
            target.WritePixels(new Int32Rect(0, 0, w, h), b, w * 3, 0);
            if (target.CanFreeze) target.Freeze();
            return target;
        }

        #endregion
    }
    public class DetectEventArgs : EventArgs
    {
        /// <summary>
        /// A copy of the pixels made at construction, so handlers get a snapshot that does not
        /// depend on the bitmap.
        /// </summary>
        public byte[] pixels;
        public int width;
        public int height;

        public DetectEventArgs(BitmapSource targetImage)
        {
            // Pixel counts, whatever the DPI; the copy assumes a Bgr24 image.
            width = targetImage.PixelWidth;
            height = targetImage.PixelHeight;
            pixels = new byte[width * height * 3];
            targetImage.CopyPixels(pixels, width * 3, 0);
        }
    }

    /// <summary>
    /// 簡易的な選択の設定
    /// </summary>
    public class SimpleSettings
    {
        public CertificationLevel CertificationLevel { get; set; }
        public SimpleSettings()
        {
            // Constructing the level reads its value from settings at once and may write derived
            // thresholds.
            CertificationLevel = new CertificationLevel();
        }
    }


    /// <summary>
    /// Base class for a setting backed by an enum. Load runs from this constructor, so a subclass's
    /// Load and Reflect run before the body of its own constructor.
    /// </summary>
    public abstract class Level<TEnum>
    {
        private TEnum _Value;
        public TEnum DefaultValue;
        public TEnum Value
        {
            get { return this._Value; }
            // Every assignment calls Reflect, including those made by SetValue during Load.
            set { _Value = value; Reflect(); }
        }
        public readonly System.Array LevelList = Enum.GetValues(typeof(TEnum));
        protected Level(TEnum defaultValue)
        {
            DefaultValue = defaultValue;
            this.Load();
        }

        /// <summary>
        /// Holds the same values as LevelList but builds a new array on each read.
        /// </summary>
        public System.Array Values => Enum.GetValues(typeof(TEnum));

        public abstract void Load();
        public abstract void Reflect();

        /// <summary>
        /// Enum.Parse accepts a member name or a numeric string. A null or unknown value is logged
        /// and replaced by DefaultValue, which also goes through Reflect.
        /// </summary>
        protected void SetValue(string value)
        {
            try
            {
                TEnum val = (TEnum)Enum.Parse(typeof(TEnum), value);
                this.Value = val;
            }
            catch (Exception e)
            {
                Logging.error(e.Message);
                this.Value = this.DefaultValue;
            }
        }


    }

    public class DetectionLevel : Level<Level5>
    {
        public DetectionLevel() : base(Level5.低)
        {
        }

        public override void Load()
        {
            this.SetValue(Settings.Default.SimpleDetectionLevel);
        }

        public override void Reflect()
        {
            var sets = Settings.Default;
            string value = this.Value.ToString();
            // The stored name is compared first, so loading a valid stored name leaves the derived
            // settings as they are.
            if (value == sets.SimpleDetectionLevel) return;
            sets.SimpleDetectionLevel = value;

            // Each table has five entries, so the enum's underlying value must be 0 to 4. For
            // example, 1 gives a skin ratio of 0.24, a reset ratio of 0.85 and a histogram
            // distance of 1.
            var index = (int)this.Value;
            sets.DetectFaceSkinRatio = new double[] { 0.32, 0.24, 0.16, 0.08, 0.00 }[index];
            sets.TrackingResetSkinRatio = new double[] { 0.8, 0.85, 0.90, 0.95, 1.00 }[index];
            sets.TrackingResetHistDistance = new double[] { 1, 1, 1, 1, 0.3 }[index];
            sets.EnableProbModel = true;
            sets.EnableTracking = true;
        }
    }


    public class CertificationLevel : Level<Level5>
    {
        public CertificationLevel() : base(Level5.低)
        {
        }

        public override void Load()
        {
            this.SetValue(Settings.Default.SimpleCertificationLevel);
        }

        public override void Reflect()
        {
            var sets = Settings.Default;
            string value = this.Value.ToString();

            if (value == sets.SimpleCertificationLevel) return;
            sets.SimpleCertificationLevel = value;

            var index = (int)this.Value;
            // The thresholds fall by 0.02 per level. For example, index 3 gives 0.72 for faces and
            // 0.75 for tracking.
            sets.MinFaceSimilarity = 0.78 - index * 0.02;
            sets.MinTrackingSimilarity = 0.81 - index * 0.02;
            // The beta shift is derived from the new face threshold. It moves the exist
            // distribution, whose peak is then crossed with the found distribution's peak to set
            // ProbModelCrossPoint, so these steps must run in this order.
            sets.BetaDistShiftValue = Results.ProbModelResults.GetBataDistSiftValue(sets.MinFaceSimilarity);
            var exist = BetaDistOperator.BetaDistOperatorCs.GetBetaParamByShift
                (
                    sets.BetaDistShiftValue,
                    new double[] { sets.GeneralExistAlpha, sets.GeneralExistBeta }
                );
            var faund = new double[] { sets.GeneralFaundAlpha, sets.GeneralFaundBeta };
            var point = new double[] {
                BetaDistOperator.BetaDistOperatorCs.GetPeakPoint(exist)[0],
                BetaDistOperator.BetaDistOperatorCs.GetPeakPoint(faund)[0],
            };
            sets.ProbModelCrossPoint = BetaDistOperator.BetaDistOperatorCs.GetCrossPointByAnotoherDist(exist, faund, point);
            sets.EnableProbModel = true;
            sets.EnableTracking = true;
            sets.DictionaryClaheSetting = false;
        }
    }

    public class DeterminationSpeed : Level<Level3>
    {
        public DeterminationSpeed() : base(Level3.低)
        {
        }
        public override void Load()
        {
            this.SetValue(Settings.Default.SimpleDeterminationSpeed);
        }
        public override void Reflect()
        {
            var sets = Settings.Default;
            string value = this.Value.ToString();
            // Returns early, as the other levels do, when the setting already holds this name.
            if (value == sets.SimpleDeterminationSpeed) return;
            sets.SimpleDeterminationSpeed = value;

            var index = (int)this.Value;
            // The table has three entries, so the underlying value must be 0 to 2. Index 0 sets
            // FPS to the name of Performance value 0, and any other index sets it to the name of
            // value 1.
            sets.PostProbThreshold = new double[] { 0.65, 0.65, 0.71 }[index];
            sets.EnableProbModel = true;
            sets.FPS = Enum.ToObject(typeof(Performance), index == 0 ? 0 : 1).ToString();
        }

    }
}
