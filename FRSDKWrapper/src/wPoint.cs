/*
 * Views an 8-byte native point and exposes its first int as X, which is read and written in place.
 * The only constructor makes a non-owning view, such as the one wFacePoint.Point returns. The
 * wrapper is therefore valid only while the block it points into lives, and disposing it frees
 * nothing.
 */
using System;

namespace FRSDKWrapper
{
    public class wPoint : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.Point* nativePointer;

        /// <summary>
        /// Shares p's block without taking ownership.
        /// </summary>
        public unsafe wPoint(Canon.CFRL.Point* p)
        {
            this.isResponsible = false;
            this.nativePointer = p;
        }

        ~wPoint()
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
                    // The destroy-and-release path runs only for an owning wrapper, which the
                    // constructor shown never produces.
                    Module1.PointDestruct(p);
                    Module1.delete(p, 8ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe int X
        {
            get
            {
                // X is the int at offset 0. The second int of the 8-byte block is not read by this
                // wrapper.
                return *(int*) this.nativePointer;
            }
            // Writes go straight to the shared block, so its owner sees them.
            set
            {
                *(int*) this.nativePointer = value;
            }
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
