using System;

namespace FRSDKWrapper
{
    /// <summary>
    /// Wraps a 1-byte native recognizer block. The delete makes no native cleanup call first.
    /// </summary>
    public class wFaceRecognition : IDisposable
    {
        internal unsafe Canon.CFRL.FaceRecognition* nativePointer;

        /// <summary>
        /// Defaults to true, so instances from either constructor own their block.
        /// </summary>
        internal bool isResponsible = true;

        public unsafe wFaceRecognition(Canon.CFRL.FaceRecognition* p)
        {
            // The block is freshly allocated, and p is not stored.
            var faceRecognition = (Canon.CFRL.FaceRecognition*) Module1.@new(1ul);
            this.nativePointer = faceRecognition;
        }

        public unsafe wFaceRecognition()
        {
            this.isResponsible = true;
            var faceRecognition = (Canon.CFRL.FaceRecognition*) Module1.@new(1ul);
            this.nativePointer = faceRecognition;
        }

        ~wFaceRecognition()
        {
            this.Dispose(false);
        }

        private unsafe void FreeNativeMemory()
        {
            if (this.isResponsible)
            {
                // The pointer is nulled after the delete, so a second Dispose or the finalizer
                // frees nothing.
                var p = this.nativePointer;
                if (p != null)
                {
                    Module1.delete(p, 1ul);
                    this.nativePointer = null;
                }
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
