using System;

namespace FRSDKWrapper
{
    /// <summary>
    /// Wraps a native face detection of 20 bytes and frees it only when isResponsible marks this
    /// wrapper as its owner.
    /// </summary>
    public class wFaceDetection : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.FaceDetection* nativePointer;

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
                    // Native cleanup runs before the delete. Nulling the pointer keeps a second
                    // Dispose from freeing twice.
                    var ptr = p;
                    Module1.btb(ptr);
                    Module1.delete(ptr, 20ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe wRect Rect
        {
            get
            {
                // The rectangle is taken from the start of the face detection block.
                var wRect = new wRect((Canon.CFRL.Rect*) this.nativePointer);
                return wRect;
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
