/*
 * Wraps a native tracker held through a pointer to a 352-byte block. Start seeds the tracker with
 * a face rectangle in a BGR24 frame and records the frame size. Each Track call first asks Fail
 * whether tracking is lost, runs one native step and counts the frame; on success it copies the
 * native window into current and Result and raises OnTracking. Fail reports loss when the native
 * tracker is not tracking, the frame size differs from Start's, or a fixed-interval reset fires.
 * It then clears the stored size, so later Track calls keep failing until Start runs again, and
 * Dispose or the finalizer releases the block.
 */
using System;
using System.Drawing;
using CvWrapper;
using DetectData;

namespace Atd1TrackerCpp
{
    public partial class Atd1Tracker : IDisposable
    {
        public event EventHandler OnTracking;
        /// <summary>
        /// Boxed Rectangle of the last native window, set by Start and by each successful Track;
        /// Track unboxes it for SetResult.
        /// </summary>
        public System.ValueType current;

        /// <summary>
        /// Rebuilt on each successful Track; it keeps its previous value when tracking fails.
        /// </summary>
        public DetectResult Result;
        public bool isResetAtFixedTime;

        /// <summary>
        /// Null when allocation returned null or after ReleaseTracker; Fail and Window read through
        /// it directly, so they need it non-null.
        /// </summary>
        internal unsafe CvTracker* nativePointer;

        /// <summary>
        /// Frame count that processed must exceed before a reset fires; with 54000, the 54002nd
        /// Track call after Start sees processed at 54001 and fails with a reset.
        /// </summary>
        public int resetIntervalFrame;

        private double minHistDist;
        private double minSkinRatio;

        /// <summary>
        /// Frames stepped since Start or the last reset; Track increments it after every native
        /// step, successful or not.
        /// </summary>
        private int processed;

        /// <summary>
        /// Size recorded by Start; zero means no active tracking, so Valid fails for any nonzero
        /// frame.
        /// </summary>
        private int width;

        private int height;

        /// <summary>
        /// Uses fixed thresholds 0.5 and 0.1 for the native tracker and leaves minHistDist and
        /// minSkinRatio at zero.
        /// </summary>
        private unsafe Atd1Tracker() 
        {
            this.processed = 0;
            this.width = 0;
            this.height = 0;
            // The 352-byte block is freed here only if the call below throws; on success it
            // belongs to nativePointer until ReleaseTracker.
            CvTracker* ptr = (CvTracker*)Module1.@new(352uL);
            bool constructed = false;
            CvTracker* tracker;
            try
            {
                if (ptr == null)
                {
                    // If allocation returned null, tracker stays null.
                    tracker = null;
                }
                else
                {
                    tracker = Module1.CvTrackerConstruct(ptr, 0.5, 0.1);
                }
                // Set only after construction returns, so the finally block frees the block just
                // when CvTrackerConstruct threw.
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete(ptr, 352uL);
                }
            }
            this.nativePointer = tracker;
            this.isResetAtFixedTime = false;
            this.resetIntervalFrame = 54000;
        }

        public unsafe Atd1Tracker(double _minHistDist, double _maxNotSkinRatio, bool _isResetAtFixedTime)
        {
            this.processed = 0;
            this.width = 0;
            this.height = 0;
            this.minHistDist = _minHistDist;
            // The native tracker takes a minimum skin ratio, so a maximum non-skin ratio of 0.3
            // becomes 0.7.
            this.minSkinRatio = 1.0 - _maxNotSkinRatio;
            this.isResetAtFixedTime = _isResetAtFixedTime;
            this.resetIntervalFrame = 54000;
            // The block is freed only if the call below throws; otherwise nativePointer owns it.
            CvTracker* ptr = (CvTracker*)Module1.@new(352uL);
            bool constructed = false;
            CvTracker* tracker;
            try
            {
                if (ptr == null)
                {
                    tracker = null;
                }
                else
                {
                    tracker = Module1.CvTrackerConstruct(ptr, _minHistDist, 1.0 - _maxNotSkinRatio);
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete(ptr, 352uL);
                }
            }
            this.nativePointer = tracker;
        }

        /// <summary>
        /// Releases native memory if Dispose was never called.
        /// </summary>
        ~Atd1Tracker()
        {
            this.ReleaseTracker();
        }

        private unsafe void ReleaseTracker()
        {
            // nativePointer is nulled after release, so Dispose followed by the finalizer frees the block
            // once.
            CvTracker* ptr = this.nativePointer;
            if (ptr != null)
            {
                Module1.CvTrackerDestruct(ptr);
                Module1.delete(ptr, 352uL);
                this.nativePointer = null;
            }
        }

        protected void raise_OnTracking(object sender, EventArgs e)
        {
            EventHandler handler = this.OnTracking;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Returns false, meaning tracking can continue, only when the native tracker is tracking,
        /// w and h match Start's size and no fixed-interval reset is due; in every other case it
        /// clears the stored size and count and returns true.
        /// </summary>
        public unsafe bool Fail(int w, int h)
        {
            if (this.nativePointer->Tracking != 0)
            {
                if (this.Valid(w, h))
                {
                    if (!this.reset())
                    {
                        return false;
                    }
                }
            }
            // Zeroing the size makes Valid false for later nonzero frames, so Fail keeps returning
            // true until Start is called again.
            this.width = 0;
            this.height = 0;
            this.processed = 0;
            return true;
        }

        public void resetProcessedCount()
        {
            this.processed = 0;
        }

        /// <summary>
        /// Returns true and clears the counters only when fixed-time resets are on and processed
        /// has passed resetIntervalFrame; Fail is its only caller.
        /// </summary>
        private bool reset()
        {
            bool result;
            if (!this.isResetAtFixedTime)
            {
                result = false;
            }
            else
            {
                if (this.processed > this.resetIntervalFrame)
                {
                    this.processed = 0;
                    this.width = 0;
                    this.height = 0;
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// The frame size is the one tracking started on.
        /// </summary>
        public bool Valid(int w, int h)
        {
            return !this.changeResolution(w, h);
        }

        /// <summary>
        /// 検出した顔で追跡を始める。顔の肌色率が下限に届かなければ始めない。
        /// </summary>
        public unsafe bool Start(byte[] bgr24, int w, int h, Rectangle face)
        {
            // Size, count and current are updated whether or not the native start succeeds.
            bool tracking;
            fixed (byte* p = bgr24)
            {
                tracking = Module1.TrackerStart(this.nativePointer, p, w, h, face.X, face.Y, face.Width, face.Height);
            }
            this.width = w;
            this.height = h;
            this.processed = 0;
            this.current = this.Window;
            return tracking;
        }

        /// <summary>
        /// 1フレーム追跡する。追跡できたら current と Result を更新して OnTracking を発行する。
        /// 見失ったら false を返し、Fail が true になる。
        /// </summary>
        public unsafe bool Track(byte[] bgr24, int w, int h, DateTime timeStamp)
        {
            // Checked before the native call, so a lost or reset tracker is not stepped.
            if (this.Fail(w, h))
            {
                return false;
            }
            bool tracking;
            fixed (byte* p = bgr24)
            {
                tracking = Module1.TrackerTrack(this.nativePointer, p, w, h);
            }
            // Counted before the success check, so failed frames also move toward the
            // fixed-interval reset.
            this.processed++;
            if (!tracking)
            {
                return false;
            }
            this.current = this.Window;
            this.SetResult((Rectangle) this.current, timeStamp);
            this.raise_OnTracking(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// 画像中の矩形の肌色率
        /// </summary>
        public static unsafe double SkinRatio(byte[] bgr24, int w, int h, Rectangle rect)
        {
            fixed (byte* p = bgr24)
            {
                return Module1.SkinRatio(p, w, h, rect.X, rect.Y, rect.Width, rect.Height);
            }
        }

        /// <summary>
        /// Copies the native tracker's current rectangle; read after Start and after each
        /// successful Track.
        /// </summary>
        private unsafe Rectangle Window
        {
            get
            {
                return new Rectangle(this.nativePointer->X, this.nativePointer->Y, this.nativePointer->Width, this.nativePointer->Height);
            }
        }

        private void SetResult(Rectangle rect, DateTime timeStamp)
        {
            // A tracking result holds a single face with no similarity scores, marked certified.
            var face = new DetectFace
            {
                X = rect.X,
                Y = rect.Y,
                Width = rect.Width,
                Height = rect.Height,
                Similarities = new System.Collections.Generic.Dictionary<string, double>(),
                Certified = true
            };
            this.Result = new DetectResult
            {
                Status = RecognizeStatuses.FaceTracking,
                TimeStamp = timeStamp,
                Faces = new[] { face }
            };
        }

        /// <summary>
        /// A difference in either dimension counts, for example 640x480 against a stored 640x360.
        /// </summary>
        private bool changeResolution(int w, int h)
        {
            return w != this.width || h != this.height;
        }

        /// <summary>
        /// The disposing flag is ignored; the Dispose and finalizer paths do the same native
        /// release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.ReleaseTracker();
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The native block is already freed, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }
    }
}
