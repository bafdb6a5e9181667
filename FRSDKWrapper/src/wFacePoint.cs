/*
 * Wraps a 16-byte native face point and exposes its leading 8 bytes as a wPoint view into the same
 * block. When this wrapper owns the block, disposal destroys and releases it.
 */
using System;

namespace FRSDKWrapper
{
    public class wFacePoint : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.FacePoint* nativePointer;

        ~wFacePoint()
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
                    // The native destructor runs before the 16 bytes are released. The pointer is
                    // then nulled, so a later call frees nothing.
                    Module1.FacePointDestruct(p);
                    Module1.delete(p, 16ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe wPoint Point
        {
            get
            {
                // The returned wPoint shares this block and must not be used after the block is
                // freed.
                return new wPoint((Canon.CFRL.Point*) this.nativePointer);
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
