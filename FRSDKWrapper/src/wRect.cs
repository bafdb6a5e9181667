/*
 * Views a 16-byte native rectangle as four 32-bit ints: X, Y, Width and Height at offsets 0, 4, 8
 * and 12. Instances are built on pointers into larger blocks, such as the start of a face
 * detection, and never own them, so they depend on that block staying alive. Only X can be
 * written, and writes land in the shared block.
 */
using System;

namespace FRSDKWrapper
{
    public class wRect : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.Rect* nativePointer;

        /// <summary>
        /// Shares p's block without taking ownership.
        /// </summary>
        public unsafe wRect(Canon.CFRL.Rect* p)
        {
            this.isResponsible = false;
            this.nativePointer = p;
        }

        ~wRect()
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
                    // This path runs only for an owning wrapper. The constructor shown makes views
                    // only.
                    Module1.RectDestruct(p);
                    Module1.delete(p, 16ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe int X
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

        public unsafe int Y
        {
            get
            {
                return *(int*) ((byte*) this.nativePointer + 4);
            }
        }

        public unsafe int Width
        {
            get
            {
                // Width and Height are returned as stored, with no check that they are positive.
                return *(int*) ((byte*) this.nativePointer + 8);
            }
        }

        public unsafe int Height
        {
            get
            {
                return *(int*) ((byte*) this.nativePointer + 12);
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
