/*
 * Owns a 48-byte native parameter block: a native string path in its first 32 bytes followed by a
 * face detect parameter block. Path converts between the managed and native strings on every
 * access. Parameter returns a view into the nested settings, so the nested wrappers depend on this
 * object staying undisposed. Disposal runs the native destructor and then releases the block.
 */
using System;

namespace FRSDKWrapper
{
    public class wParameter : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.Parameter* nativePointer;

        public unsafe wParameter()
        {
            this.isResponsible = true;
            // The block comes from the native allocator with the same 48-byte size used when it is
            // released.
            this.nativePointer = (Canon.CFRL.Parameter*) Module1.@new(48ul);
        }

        ~wParameter()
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
                    Module1.ParameterDestruct(p);
                    Module1.delete(p, 48ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe string Path
        {
            get
            {
                // Each get converts the native string at the start of the block.
                return Module1.StringRead((std.cp*) this.nativePointer);
            }
            set
            {
                // Assigns into the native string in place, so the block's size does not change
                // with the path's length.
                Module1.StringAssign((std.cp*) this.nativePointer, value);
            }
        }

        /// <summary>
        /// The face detection settings follow the 32-byte path. The getter shares this block, so
        /// writes through it stay; the setter copies value's 16 bytes in.
        /// </summary>
        public unsafe wFaceDetectParameter Parameter
        {
            get
            {
                return new wFaceDetectParameter((Canon.CFRL.FaceDetectParameter*) ((byte*) this.nativePointer + 32));
            }
            // Disposing value afterwards does not affect this block, and later changes to value do
            // not reach it.
            set
            {
                *(Canon.CFRL.FaceDetectParameter*) ((byte*) this.nativePointer + 32) = *value.nativePointer;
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
