/*
 * Views an 84-byte native face parts block and reads its three pose angles, widening each from a
 * 32-bit float to a double. The only constructor makes a non-owning view, such as the one
 * GetFaceParts on wDetectResult returns, so this wrapper depends on its source staying alive. For
 * such views, Dispose and the finalizer release nothing.
 */
using System;

namespace FRSDKWrapper
{
    public partial class wFacePartsDetection : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.FacePartsDetection* nativePointer;

        /// <summary>
        /// Shares p's 84-byte block without taking ownership.
        /// </summary>
        public unsafe wFacePartsDetection(Canon.CFRL.FacePartsDetection* p)
        {
            this.isResponsible = false;
            this.nativePointer = p;
        }

        ~wFacePartsDetection()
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
                    Module1.delete(p, 84ul);
                    this.nativePointer = null;
                }
            }
        }

        /// <summary>
        /// The pose angles are 32-bit floats in degrees after the four 16-byte face points.
        /// </summary>
        public unsafe double Pitch
        {
            get
            {
                // Widening float to double is exact, so the stored angle comes back unchanged.
                return *(float*) ((byte*) this.nativePointer + 64);
            }
        }

        public unsafe double Yaw
        {
            get
            {
                // Yaw is the float 4 bytes after Pitch.
                return *(float*) ((byte*) this.nativePointer + 68);
            }
        }

        public unsafe double Roll
        {
            get
            {
                // Roll sits at byte 72. Bytes 76 to 83 are not read by this wrapper.
                return *(float*) ((byte*) this.nativePointer + 72);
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
