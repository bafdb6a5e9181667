using System;
using System.Linq;

namespace FRSDKWrapper
{
    public partial class wMatchingResult : IDisposable
    {
        /// <summary>
        /// Wraps a native matching result of 48 bytes and frees it only when isResponsible marks
        /// this wrapper as its owner.
        /// </summary>
        internal bool isResponsible;
        internal unsafe Canon.CFRL.MatchingResult* nativePointer;

        /// <summary>
        /// Shares p's block without taking ownership.
        /// </summary>
        public unsafe wMatchingResult(Canon.CFRL.MatchingResult* p)
        {
            this.isResponsible = false;
            this.nativePointer = p;
        }

        ~wMatchingResult()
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
                    Module1.MatchingResultDestruct(p);
                    Module1.delete(p, 48ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe wFaceDetection Face
        {
            get
            {
                // The face detection is taken from the start of the matching result block.
                return new wFaceDetection((Canon.CFRL.FaceDetection*) this.nativePointer);
            }
        }

        /// <summary>
        /// The matches, best first; each wrapper shares this block's array.
        /// </summary>
        public unsafe wMatchingData[] Data
        {
            get
            {
                var begin = *(Canon.CFRL.MatchingData**) ((byte*) this.nativePointer + 24);
                var end = *(Canon.CFRL.MatchingData**) ((byte*) this.nativePointer + 32);
                var data = new wMatchingData[end - begin];
                for (var i = 0; i < data.Length; i++)
                {
                    data[i] = new wMatchingData(begin + i);
                }
                return data;
            }
        }

        /// <summary>
        /// Two results are equal when their faces and their matches are, whichever block holds
        /// them. A null target or one of another type is not equal.
        /// </summary>
        public override unsafe bool Equals(object target)
        {
            var result = target as wMatchingResult;
            if (result == null) return false;
            var wFaceDetection = new wFaceDetection((Canon.CFRL.FaceDetection*) result.nativePointer);
            var wFaceDetection2 = new wFaceDetection((Canon.CFRL.FaceDetection*) this.nativePointer);
            return (wFaceDetection2.Equals(wFaceDetection) && this.Data.SequenceEqual(result.Data));
        }

        public override unsafe int GetHashCode()
        {
            var wFaceDetection = new wFaceDetection((Canon.CFRL.FaceDetection*) this.nativePointer);
            // Combines the number of matches and the face, both of which Equals compares.
            return this.Data.Length ^ wFaceDetection.GetHashCode();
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
