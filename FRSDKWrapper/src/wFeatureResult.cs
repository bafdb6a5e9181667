/*
 * Manages the lifetime of a 48-byte native feature result, which it destroys and releases on
 * dispose or finalization when it owns it. No fields are exposed.
 */
using System;

namespace FRSDKWrapper
{
    public class wFeatureResult : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.FeatureResult* nativePointer;

        ~wFeatureResult()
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
                    // The native destructor runs first, and then the 48 bytes go back to the
                    // allocator. The pointer is then nulled, so a later finalizer does not free
                    // the block a second time.
                    Module1.FeatureResultDestruct(p);
                    Module1.delete(p, 48ul);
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
