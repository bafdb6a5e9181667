/*
 * Wraps a 136-byte native tracking result and reads its track ID, a native string at the start of
 * the block that is converted to a managed string on each access. When the wrapper owns the block,
 * disposal destroys and releases it.
 */
using System;

namespace FRSDKWrapper
{
    public class wTrackingResult : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.TrackingResult* nativePointer;

        ~wTrackingResult()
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
                    // The native destructor runs first, and then the 136 bytes are released. The
                    // pointer is then nulled, so the block is freed once.
                    Module1.TrackingResultDestruct(p);
                    Module1.delete(p, 136ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe string TrackId
        {
            get
            {
                return Module1.StringRead((std.cp*) this.nativePointer);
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
