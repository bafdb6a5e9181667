using System;
using CvClahe;

namespace Filter
{
    /// <summary>
    /// Holds a pointer to a 16-byte native block set up in the constructor.
    /// </summary>
    public class ClaheFilter : IDisposable
    {
        private unsafe ClaheWrapper* w;

        //
        // Methods
        //
        public unsafe ClaheFilter()
        {
            // The 16-byte block is freed here only if the call below throws; a null allocation
            // leaves w null.
            ClaheWrapper* ptr = (ClaheWrapper*)Module1.@new(unchecked ((ulong)(0x10)));
            bool flag = false;
            ClaheWrapper* value;
            try
            {
                if (ptr == null)
                {
                    value = null;
                }
                else
                {
                    value = Module1.ClaheWrapperConstruct(ptr);
                }
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    Module1.delete(ptr, unchecked ((ulong)(0x10)));
                }
            }
            this.w = value;
        }

        /// <summary>
        /// Equalises the contrast of a BGR24 image (rows without padding) in place.
        /// </summary>
        public unsafe void Apply(byte[] bgr24, int width, int height)
        {
            fixed (byte* p = bgr24)
            {
                Module1.ClaheApply(this.w, p, width, height);
            }
        }

        ~ClaheFilter()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Frees the block; w is nulled so Dispose followed by the finalizer frees it once.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            Module1.delete(this.w, unchecked ((ulong)(0x10)));
            this.w = null;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
