/*
 * Owns a 12-byte native similarity settings block allocated by its constructor and exposes only
 * its first int, MaxItemCnt, which is read and written in place. Dispose or the finalizer runs the
 * native destructor and releases the block once. After that the pointer is null, so the property
 * must not be used.
 */
using System;

namespace FRSDKWrapper
{
    public class wSimilarityParameter : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.SimilarityParameter* nativePointer;

        public unsafe wSimilarityParameter()
        {
            this.isResponsible = true;
            this.nativePointer = (Canon.CFRL.SimilarityParameter*) Module1.@new(12ul);
        }

        ~wSimilarityParameter()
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
                    // The native destructor runs before the 12 bytes are released.
                    Module1.SimilarityParameterDestruct(p);
                    Module1.delete(p, 12ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe int MaxItemCnt
        {
            get
            {
                // Bytes 4 to 11 of the block are neither read nor written by this wrapper.
                return *(int*)this.nativePointer;
            }
            set
            {
                *(int*)this.nativePointer = value;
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
