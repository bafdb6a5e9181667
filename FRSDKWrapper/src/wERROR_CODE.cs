/*
 * Wraps an 8-byte native error code: a category int followed by a detail code int, both read in
 * place. The internal constructor takes ownership of a block. The copy constructor and op_Assign
 * produce views that share the source's block and never free it, so such copies depend on the
 * owner staying undisposed. IsSuccess defers to the native check rather than comparing category to
 * SUCCESS here.
 */
using System;

namespace FRSDKWrapper
{
    public class wERROR_CODE : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.ERROR_CODE* nativePointer;

        public unsafe wERROR_CODE(wERROR_CODE rhs)
        {
            // The copy shares rhs's pointer instead of duplicating the block, so it must not be
            // used after rhs is disposed.
            this.isResponsible = false;
            this.nativePointer = rhs.nativePointer;
        }

        /// <summary>
        /// Takes ownership of p, a block the recognizer's calls have filled.
        /// </summary>
        internal unsafe wERROR_CODE(Canon.CFRL.ERROR_CODE* p)
        {
            this.isResponsible = true;
            this.nativePointer = p;
        }

        ~wERROR_CODE()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Replaces s with a new view of rhs. Neither the instance this is called on nor the object
        /// previously in s is disposed.
        /// </summary>
        public void op_Assign(ref wERROR_CODE s, wERROR_CODE rhs)
        {
            var cleanup = 0;
            var copy = new wERROR_CODE(rhs);
            var assigned = false;
            try
            {
                // Bit 1 of cleanup together with assigned decides in the finally whether s is
                // disposed: only when bit 1 is set but the assignment did not finish.
                cleanup = 1;
                s = copy;
                assigned = true;
            }
            finally
            {
                if (!assigned && (cleanup & 1) != 0)
                {
                    cleanup &= -2;
                    ((IDisposable)s).Dispose();
                }
            }
        }

        private unsafe void FreeNativeMemory()
        {
            if (this.isResponsible)
            {
                var p = this.nativePointer;
                if (p != null)
                {
                    // Released with the 8-byte size. No native destructor is called for this type.
                    Module1.delete(p, 8ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe wERROR_CODE.wERROR_CATEGORY category
        {
            get
            {
                // The category is cast without a range check, so numbers outside the enum come
                // back as unnamed members.
                return (wERROR_CODE.wERROR_CATEGORY) (*(int*) this.nativePointer);
            }
            set
            {
                *(int*) this.nativePointer = (int) value;
            }
        }

        public unsafe int Code
        {
            get
            {
                // The detail code is the second 32-bit int of the native block.
                return *((int*) this.nativePointer + 1);
            }
        }

        public unsafe bool IsSuccess()
        {
            // Delegates the success test on the whole block to native code.
            return Module1.ErrorCodeIsSuccess(this.nativePointer);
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

        public enum wERROR_CATEGORY
        {
            SUCCESS,
            IMAGE,
            PARAMETER,
            LICENSE,
            REGISTER,
            SIMILARITY,
            DETECT_FACE,
            TRACK_FACE,
            DETECT_FACE_PARTS,
            GET_FEATURE,
            COMPARE_FEATURE,
            /// <summary>
            /// SYSTEM_ERROR is pinned to 11, the value that already follows COMPARE_FEATURE's 10.
            /// </summary>
            SYSTEM_ERROR = 11
        }
    }
}
