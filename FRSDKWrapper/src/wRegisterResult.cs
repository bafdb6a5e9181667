/*
 * Views a 144-byte native register result: a 104-byte detect result at its start followed by a
 * registration. Result hands out an independent copy of the detect result, which the caller owns
 * and should dispose. Registration returns a view tied to this block. Assigning Result copies
 * another detect result's contents back into this block through the native assign.
 */
using System;

namespace FRSDKWrapper
{
    public class wRegisterResult : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.RegisterResult* nativePointer;

        /// <summary>
        /// Shares p's block without taking ownership.
        /// </summary>
        public unsafe wRegisterResult(Canon.CFRL.RegisterResult* p)
        {
            this.isResponsible = false;
            this.nativePointer = p;
        }

        ~wRegisterResult()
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
                    Module1.RegisterResultDestruct(p);
                    Module1.delete(p, 144ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe wDetectResult Result
        {
            get
            {
                // The wDetectResult constructor allocates and fills its own block, so changes made
                // through the returned object do not reach this block.
                return new wDetectResult((Canon.CFRL.DetectResult*) this.nativePointer);
            }
            set
            {
                // value must wrap a live block. Its contents are copied, so value can be disposed
                // afterwards.
                Module1.DetectResultAssign((Canon.CFRL.DetectResult*) this.nativePointer, value.nativePointer);
            }
        }

        public unsafe wRegistration Registration
        {
            get
            {
                // The registration follows the 104-byte detect result.
                return new wRegistration((Canon.CFRL.Registration*) ((byte*) this.nativePointer + 104));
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
