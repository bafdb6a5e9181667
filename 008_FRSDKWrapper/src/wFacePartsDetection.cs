using System;

namespace FRSDKWrapper
{
    public partial class wFacePartsDetection : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.FacePartsDetection* nativePointer;

        ~wFacePartsDetection()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Finalizer and Dispose take the same path, releasing native memory through
        /// FreeNativeMemory.
        /// </summary>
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
