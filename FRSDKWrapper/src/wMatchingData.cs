/*
 * Views one native match: a 32-bit similarity score at offset 0 and a registration block from byte
 * 8. Instances are built on a pointer, such as an element of a matching result's array, and do not
 * own it. Equality compares the score and the registration's Uuid string read from the native
 * block, so views of separate elements can be equal.
 */
using System;

namespace FRSDKWrapper
{
    public class wMatchingData : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.MatchingData* nativePointer;

        /// <summary>
        /// Shares p's block without taking ownership.
        /// </summary>
        public unsafe wMatchingData(Canon.CFRL.MatchingData* p)
        {
            this.isResponsible = false;
            this.nativePointer = p;
        }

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
                    // Runs the native destructor, then releases 48 bytes, but only when this
                    // wrapper owns the block.
                    Module1.MatchingDataDestruct(p);
                    Module1.delete(p, 48ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe int SimilarityScore
        {
            get
            {
                return *(int*) this.nativePointer;
            }
            // Writes go straight to the shared block, so every view of it sees the new score.
            set
            {
                *(int*) this.nativePointer = value;
            }
        }

        public unsafe wRegistration Registration
        {
            get
            {
                // The registration follows the score at the next 8-byte boundary.
                return new wRegistration((Canon.CFRL.Registration*) ((byte*) this.nativePointer + 8));
            }
        }

        /// <summary>
        /// Two matches are equal when their scores and registration IDs are, whichever block holds
        /// them.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as wMatchingData;
            if (other == null) return false;
            // Each Uuid access converts the native string again, so one comparison with equal
            // scores performs two conversions.
            return this.SimilarityScore == other.SimilarityScore && this.Registration.Uuid == other.Registration.Uuid;
        }

        public override int GetHashCode()
        {
            // Equal matches must share a score, so hashing only the score keeps them in the same
            // bucket. Matches with the same score but different IDs collide.
            return this.SimilarityScore;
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
