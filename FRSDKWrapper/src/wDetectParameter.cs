/*
 * Wraps a 12-byte native block of face detection settings and reads and writes its three 32-bit
 * fields in place. An instance either owns its block, which the parameterless constructor
 * allocates and which dispose or finalization destroys and releases, or views a block owned
 * elsewhere and never frees it. A face detect parameter's DetectParameter getter returns such a
 * view. Each property dereferences nativePointer directly, so the block must still be live when
 * the property is used.
 */
using System;

namespace FRSDKWrapper
{
    public class wDetectParameter : IDisposable
    {
        /// <summary>
        /// True only when this wrapper allocated the block and must destroy and free it. Views
        /// leave that to the block's owner.
        /// </summary>
        internal bool isResponsible;
        internal unsafe Canon.CFRL.DetectParameter* nativePointer;

        public unsafe wDetectParameter()
        {
            this.isResponsible = true;
            // No native constructor is called on the new block. It is released later with the same
            // 12-byte size.
            this.nativePointer = (Canon.CFRL.DetectParameter*) Module1.@new(12ul);
        }

        /// <summary>
        /// Shares p's block without taking ownership.
        /// </summary>
        public unsafe wDetectParameter(Canon.CFRL.DetectParameter* p)
        {
            this.isResponsible = false;
            // A view stays valid only while p's owner keeps the block alive.
            this.nativePointer = p;
        }

        ~wDetectParameter()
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
                    // The native destructor runs before the memory is released with the size it
                    // was allocated with.
                    Module1.DetectParameterDestruct(p);
                    Module1.delete(p, 12ul);
                    // With the pointer nulled, a second call does nothing, so Dispose followed by
                    // the finalizer frees only once.
                    this.nativePointer = null;
                }
            }
        }

        public unsafe int MinFaceWidth
        {
            get
            {
                return *(int*)this.nativePointer;
            }
            set
            {
                *(int*)this.nativePointer = value;
            }
        }

        public unsafe wDetectionSensitivity Level
        {
            get
            {
                // Level is the int at byte 4, cast to the enum without a range check, so a stored
                // value outside 0 to 2 comes back as an unnamed member.
                return (wDetectionSensitivity) (*(int*) ((byte*) this.nativePointer + 4));
            }
            set
            {
                *(int*) ((byte*) this.nativePointer + 4) = (int) value;
            }
        }

        /// <summary>
        /// A value of 0 or less sets no upper limit.
        /// </summary>
        public unsafe int MaxFaceWidth
        {
            get
            {
                return *(int*) ((byte*) this.nativePointer + 8);
            }
            set
            {
                *(int*) ((byte*) this.nativePointer + 8) = value;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Both branches free the block, so the finalizer still releases it when Dispose was
            // never called.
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
            // Once the block is freed, the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }
    }

    public enum wDetectionSensitivity
    {
        HIGH,
        STANDARD,
        LOW
    }
}
