/*
 * Wraps a 40-byte native image block whose fields the properties address by offset: width at 0,
 * height at 4, bytes per pixel at 8, the pixel buffer pointer at 16 and its length at 24. The
 * parameterless constructor allocates and owns the block. ImageData copies bytes between managed
 * arrays and the native buffer. Disposal runs ImageDestruct and then deletes the block. Nothing
 * checks that the width, height and bytes per pixel agree with the buffer length.
 */
using System;

namespace FRSDKWrapper
{
    /// <summary>
    /// Wraps a native image and frees its 40-byte block only when this wrapper owns it.
    /// </summary>
    public class wImage : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.Image* nativePointer;

        public unsafe wImage()
        {
            this.isResponsible = true;
            // Owning the block means Dispose or the finalizer will call ImageDestruct on it and
            // then delete it.
            this.nativePointer = (Canon.CFRL.Image*) Module1.@new(40ul);
        }

        ~wImage()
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
                    Module1.ImageDestruct(p);
                    Module1.delete(p, 40ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe int Width
        {
            get
            {
                return *(int*) this.nativePointer;
            }
            set
            {
                *(int*) this.nativePointer = value;
            }
        }

        public unsafe int Height
        {
            get
            {
                return *(int*) ((byte*) this.nativePointer + 4);
            }
            set
            {
                *(int*) ((byte*) this.nativePointer + 4) = value;
            }
        }

        public unsafe int BytesPerPixel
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

        /// <summary>
        /// Rows without padding. Each get copies the native pixels out; each set frees the old
        /// buffer and copies value into a new one.
        /// </summary>
        public unsafe byte[] ImageData
        {
            get
            {
                var data = *(byte**) ((byte*) this.nativePointer + 16);
                // A buffer without padding for a 640 by 480 image at 3 bytes per pixel holds
                // 921,600 bytes.
                var length = *(ulong*) ((byte*) this.nativePointer + 24);
                var bytes = new byte[length];
                // A null buffer pointer yields a zero-filled array of the stored length instead of
                // null.
                if (data != null)
                {
                    System.Runtime.InteropServices.Marshal.Copy((IntPtr) data, bytes, 0, bytes.Length);
                }
                return bytes;
            }
            set
            {
                // ImageDestruct runs while the old buffer pointer is still in the block. The
                // pointer and length fields are overwritten only after the new copy is made.
                Module1.ImageDestruct(this.nativePointer);
                var data = (byte*) Module1.@new((ulong) value.Length);
                // All value.Length bytes are copied, and an empty array stores a length of 0.
                System.Runtime.InteropServices.Marshal.Copy(value, 0, (IntPtr) data, value.Length);
                *(byte**) ((byte*) this.nativePointer + 16) = data;
                *(ulong*) ((byte*) this.nativePointer + 24) = (ulong) value.Length;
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
