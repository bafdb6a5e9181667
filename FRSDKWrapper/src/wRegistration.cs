/*
 * Views a 40-byte native registration: a native string ID at its start and an int group ID after
 * the string's 32 bytes. It never owns the block it was built on, so it relies on the enclosing
 * match or register result staying alive.
 */
using System;

namespace FRSDKWrapper
{
    public class wRegistration : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.Registration* nativePointer;

        /// <summary>
        /// Shares p's block without taking ownership.
        /// </summary>
        public unsafe wRegistration(Canon.CFRL.Registration* p)
        {
            this.isResponsible = false;
            this.nativePointer = p;
        }

        ~wRegistration()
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
                    Module1.RegistrationDestruct(p);
                    Module1.delete(p, 40ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe string Uuid
        {
            get
            {
                // Each read converts the native string anew, so every read allocates a new managed
                // string.
                return Module1.StringRead((std.cp*) this.nativePointer);
            }
        }

        public unsafe int GroupId
        {
            get
            {
                // GroupId follows the 32-byte native string.
                return *(int*) ((byte*) this.nativePointer + 32);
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
