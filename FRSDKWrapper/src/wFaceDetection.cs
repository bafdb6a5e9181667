/*
 * Views a native face detection block: a 16-byte rectangle at offset 0 followed by a 32-bit
 * likelihood. Instances are built on pointers into larger blocks, such as a detect result, and
 * never own them, so they stay valid only as long as that block lives. Equality compares the
 * values read through Rect and Likelihood, so views of two different blocks can compare equal.
 */
using System;

namespace FRSDKWrapper
{
    public class wFaceDetection : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.FaceDetection* nativePointer;

        /// <summary>
        /// Shares p's block without taking ownership.
        /// </summary>
        public unsafe wFaceDetection(Canon.CFRL.FaceDetection* p)
        {
            // The only constructor sets this to false, so FreeNativeMemory never reaches its
            // destroy-and-delete path for these instances.
            this.isResponsible = false;
            this.nativePointer = p;
        }

        ~wFaceDetection()
        {
            this.Dispose(false);
        }

        private unsafe void FreeNativeMemory()
        {
            if (this.isResponsible)
            {
                var p = this.nativePointer;
                if (p != null)
                {
                    Module1.FaceDetectionDestruct(p);
                    Module1.delete(p, 20ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe wRect Rect
        {
            get
            {
                // Rect is a view into the first 16 bytes of the same block.
                return new wRect((Canon.CFRL.Rect*) this.nativePointer);
            }
        }

        public unsafe int Likelihood
        {
            get
            {
                // The likelihood follows the 16-byte rectangle.
                return *(int*) ((byte*) this.nativePointer + 16);
            }
        }

        /// <summary>
        /// Two detections are equal when their rectangles and likelihoods are, whichever block
        /// holds them.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as wFaceDetection;
            // A null argument or an object of another type compares unequal.
            if (other == null) return false;
            var r = this.Rect;
            var o = other.Rect;
            return r.X == o.X && r.Y == o.Y && r.Width == o.Width && r.Height == o.Height && this.Likelihood == other.Likelihood;
        }

        public override int GetHashCode()
        {
            var r = this.Rect;
            // Likelihood is left out of the hash. Equal detections still share a rectangle and
            // therefore a hash. Example with X=1, Y=2, Width=3, Height=4: 397^2=399,
            // 399*397=158403, 158403^3=158400, 158400*397=62884800, and 62884800^4=62884804.
            // Products wrap on overflow in the default unchecked context.
            return ((r.X * 397 ^ r.Y) * 397 ^ r.Width) * 397 ^ r.Height;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.FreeNativeMemory();
                return;
            }
            this.FreeNativeMemory();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
