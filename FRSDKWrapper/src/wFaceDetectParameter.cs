/*
 * Wraps a 16-byte native block: a tracking flag in its first byte and a nested 12-byte detection
 * settings block from byte 4. The parameterless constructor makes it own its block. Given a
 * pointer, it views a block owned elsewhere, such as the one inside a wParameter. DetectParameter
 * hands out a view into this block, so the nested settings can be changed in place or replaced by
 * copying from another wrapper.
 */
using System;

namespace FRSDKWrapper
{
    public class wFaceDetectParameter : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.FaceDetectParameter* nativePointer;

        public unsafe wFaceDetectParameter()
        {
            this.isResponsible = true;
            this.nativePointer = (Canon.CFRL.FaceDetectParameter*) Module1.@new(16ul);
        }

        /// <summary>
        /// Shares p's block without taking ownership.
        /// </summary>
        public unsafe wFaceDetectParameter(Canon.CFRL.FaceDetectParameter* p)
        {
            this.isResponsible = false;
            this.nativePointer = p;
        }

        ~wFaceDetectParameter()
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
                    // The native destructor runs first, and then the 16 bytes are released.
                    Module1.FaceDetectParameterDestruct(p);
                    Module1.delete(p, 16ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe bool TrackEnable
        {
            get
            {
                // Any nonzero byte reads as true. The setter writes just one byte, leaving bytes 1
                // to 3 as they were.
                return *(byte*) this.nativePointer != 0;
            }
            set
            {
                *(bool*) this.nativePointer = value;
            }
        }

        /// <summary>
        /// The detection settings start at byte 4. The getter shares this block; the setter copies
        /// value's 12 bytes in.
        /// </summary>
        public unsafe wDetectParameter DetectParameter
        {
            get
            {
                // The returned wrapper does not own these bytes and becomes invalid when this
                // block is freed.
                return new wDetectParameter((Canon.CFRL.DetectParameter*) ((byte*) this.nativePointer + 4));
            }
            // value must wrap a live block. Later changes to value do not reach this block.
            set
            {
                *(Canon.CFRL.DetectParameter*) ((byte*) this.nativePointer + 4) = *value.nativePointer;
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
