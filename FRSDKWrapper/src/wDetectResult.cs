/*
 * Keeps a private 104-byte copy of a native detect result. Face exposes the face detection at the
 * start of that copy, and GetFaceParts exposes the face parts that follow it, both as views. The
 * constructor allocates and constructs the block and then assigns the source into it, so this
 * object stays usable after the source is gone. The returned views share the copy and become
 * invalid once this object is disposed.
 */
using System;

namespace FRSDKWrapper
{
    public partial class wDetectResult : IDisposable
    {
        internal bool isResponsible;
        internal unsafe Canon.CFRL.DetectResult* nativePointer;

        public unsafe wDetectResult(Canon.CFRL.DetectResult* p)
        {
            // This wrapper always owns its block, because it copies p rather than sharing it.
            this.isResponsible = true;
            var detectResult = (Canon.CFRL.DetectResult*) Module1.@new(104ul);
            var result = false;
            try
            {
                // The native constructor runs only on a non-null allocation. On null,
                // nativePointer stays null and the assign below receives null.
                if (detectResult != null)
                {
                    detectResult = Module1.DetectResultConstruct(detectResult);
                    result = true;
                }
                else
                {
                    detectResult = null;
                    result = true;
                }
            }
            finally
            {
                // The finally releases the allocation only when the try is left before result is
                // set.
                if (!result)
                {
                    Module1.delete(detectResult, 104ul);
                }
            }
            this.nativePointer = detectResult;
            // Copies p's contents into the owned block. The pointer p itself is not kept.
            Module1.DetectResultAssign(detectResult, p);
        }

        ~wDetectResult()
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
                    // Release uses the same 104-byte size as the allocation.
                    Module1.delete(p, 104ul);
                    this.nativePointer = null;
                }
            }
        }

        public unsafe wFaceDetection Face
        {
            get
            {
                // The face detection is taken from the start of the detect result block.
                return new wFaceDetection((Canon.CFRL.FaceDetection*) this.nativePointer);
            }
        }

        /// <summary>
        /// The face parts follow the 20-byte face detection; the wrapper shares this block.
        /// </summary>
        public unsafe wFacePartsDetection GetFaceParts()
        {
            return new wFacePartsDetection((Canon.CFRL.FacePartsDetection*) ((byte*) this.nativePointer + 20));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both paths free the copy, so a view taken from Face or GetFaceParts must not be
                // used after this.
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
