using System;
using CvClahe;

namespace Filter
{
    /// <summary>
    /// Holds a pointer to a 16-byte native block set up in the constructor.
    /// </summary>
    public class ClaheFilter : IDisposable
    {
        private unsafe ClaheWrapper* nativePointer;

        public unsafe ClaheFilter()
        {
            // The 16-byte block is freed here only if the call below throws; a null allocation
            // leaves nativePointer null.
            ClaheWrapper* ptr = (ClaheWrapper*)Module1.@new(16ul);
            bool constructed = false;
            ClaheWrapper* clahe;
            try
            {
                if (ptr == null)
                {
                    clahe = null;
                }
                else
                {
                    clahe = Module1.ClaheWrapperConstruct(ptr);
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete(ptr, 16ul);
                }
            }
            this.nativePointer = clahe;
        }

        /// <summary>
        /// Equalises the contrast of a BGR24 image (rows without padding) in place.
        /// </summary>
        public unsafe void Apply(byte[] bgr24, int width, int height)
        {
            fixed (byte* p = bgr24)
            {
                Module1.ClaheApply(this.nativePointer, p, width, height);
            }
        }

        ~ClaheFilter()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Frees the block; nativePointer is nulled so Dispose followed by the finalizer frees it once.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            Module1.delete(this.nativePointer, 16ul);
            this.nativePointer = null;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
