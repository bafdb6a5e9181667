using System;

namespace FRSDKWrapper
{
    /// <summary>
    /// Wraps native matching data of 48 bytes and frees it only when isResponsible marks this
    /// wrapper as its owner.
    /// </summary>
    public class wMatchingData : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.MatchingData* nativePointer;

        ~wMatchingData()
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
                    Module1.bsn(ptr);
                    Module1.delete(ptr, 48ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe int SimilarityScore
        {
            get
            {
                // SimilarityScore is the first 32-bit field of the matching data block.
                return *(int*) this.nativePointer;
            }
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
