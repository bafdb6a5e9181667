/*
 * Wraps a native recognizer block and routes each public operation through a Module1 call. Every
 * operation allocates a fresh 8-byte error block, passes it with the recognizer pointer to the
 * native call, and returns it inside an owning wERROR_CODE, so callers must dispose every returned
 * code. Operations that produce arrays copy each native element into its own new block with an
 * owning wrapper, then delete the native array using element size times count. A null image is
 * passed on as a null pointer, but other wrapper arguments are dereferenced and throw
 * NullReferenceException when null.
 */
using System;

namespace FRSDKWrapper
{
    /// <summary>
    /// Wraps a 1-byte native recognizer block. The delete makes no native cleanup call first.
    /// </summary>
    public class wFaceRecognition : IDisposable
    {
        /// <summary>
        /// The recognizer pointer is the first argument of every Module1 call below.
        /// </summary>
        internal unsafe Canon.CFRL.FaceRecognition* nativePointer;

        /// <summary>
        /// Defaults to true, so instances from either constructor own their block.
        /// </summary>
        internal bool isResponsible = true;

        public unsafe wFaceRecognition(Canon.CFRL.FaceRecognition* p)
        {
            // The block is freshly allocated, and p is not stored.
            this.nativePointer = (Canon.CFRL.FaceRecognition*) Module1.@new(1ul);
        }

        public unsafe wFaceRecognition()
        {
            this.isResponsible = true;
            this.nativePointer = (Canon.CFRL.FaceRecognition*) Module1.@new(1ul);
        }

        ~wFaceRecognition()
        {
            this.Dispose(false);
        }

        private unsafe void FreeNativeMemory()
        {
            if (this.isResponsible)
            {
                // The pointer is nulled after the delete, so a second Dispose or the finalizer
                // frees nothing.
                var p = this.nativePointer;
                if (p != null)
                {
                    Module1.delete(p, 1ul);
                    this.nativePointer = null;
                }
            }
        }

        /// <summary>
        /// A new 8-byte error block for one call; the returned wrapper owns it.
        /// </summary>
        private static unsafe Canon.CFRL.ERROR_CODE* NewError()
        {
            // The block goes to the native call together with the recognizer, and the caller reads
            // category and Code from it afterwards.
            return (Canon.CFRL.ERROR_CODE*) Module1.@new(8ul);
        }

        public unsafe wERROR_CODE wInitialize(wParameter parameter)
        {
            var err = NewError();
            // The settings are read through parameter.nativePointer, so a null wParameter throws
            // before the native call runs.
            Module1.FaceRecognitionInitialize(this.nativePointer, err, parameter.nativePointer);
            return new wERROR_CODE(err);
        }

        public unsafe wERROR_CODE wTerminate()
        {
            var err = NewError();
            Module1.FaceRecognitionTerminate(this.nativePointer, err);
            return new wERROR_CODE(err);
        }

        /// <summary>
        /// Each result is copied into a block of its own, and the native array is then freed.
        /// On failure results is empty.
        /// </summary>
        public unsafe wERROR_CODE wDetectFace(wImage image, wDetectParameter parameter, out wDetectResult[] results)
        {
            var err = NewError();
            Canon.CFRL.DetectResult* array;
            int count;
            // array and count are written by the native call and read only after it returns.
            Module1.FaceRecognitionDetectFace(this.nativePointer, err, image == null ? null : image.nativePointer, parameter.nativePointer, &array, &count);
            results = new wDetectResult[count];
            for (var i = 0; i < count; i++)
            {
                // Each element is copied into a fresh 104-byte block, so these wrappers stay
                // usable after the native array is deleted below.
                results[i] = new wDetectResult(array + i);
            }
            // The size is count times the 104-byte element, so three results free 312 bytes.
            Module1.delete(array, (ulong) (count * 104));
            return new wERROR_CODE(err);
        }

        /// <summary>
        /// One matching result a face. Each wrapper takes over its result's block, matches
        /// included.
        /// </summary>
        public unsafe wERROR_CODE wGetSimilarity(wImage image, wDetectResult[] faces, wSimilarityParameter parameter, out wMatchingResult[] results)
        {
            var err = NewError();
            // The faces are packed into one contiguous array of 104-byte elements for the native
            // call, so two faces allocate 208 bytes.
            var input = (Canon.CFRL.DetectResult*) Module1.@new((ulong) (faces.Length * 104));
            for (var i = 0; i < faces.Length; i++)
            {
                Module1.DetectResultAssign(input + i, faces[i].nativePointer);
            }
            Canon.CFRL.MatchingResult* array;
            Module1.FaceRecognitionGetSimilarity(this.nativePointer, err, image == null ? null : image.nativePointer, input, faces.Length, parameter.nativePointer, &array);
            // The packed input is deleted as soon as the native call returns and is not used
            // afterwards.
            Module1.delete(input, (ulong) (faces.Length * 104));
            // A null output array gives an empty result. Otherwise the count equals the number of
            // input faces, so two faces give two results.
            var count = array == null ? 0 : faces.Length;
            results = new wMatchingResult[count];
            for (var i = 0; i < count; i++)
            {
                var block = (Canon.CFRL.MatchingResult*) Module1.@new(48ul);
                *block = array[i];
                results[i] = new wMatchingResult(block) { isResponsible = true };
            }
            // With two results this frees 96 bytes. With a null array count is 0, so the size is
            // 0.
            Module1.delete(array, (ulong) (count * 48));
            return new wERROR_CODE(err);
        }

        public unsafe wERROR_CODE wTrimImage(wImage image, wFaceDetection face, out wImage trimmed)
        {
            var err = NewError();
            // trimmed owns a new block before the call and receives the output, so the caller must
            // dispose it even when the error code reports failure.
            trimmed = new wImage();
            Module1.FaceRecognitionTrimImage(this.nativePointer, err, image == null ? null : image.nativePointer, face.nativePointer, trimmed.nativePointer);
            return new wERROR_CODE(err);
        }

        public unsafe wERROR_CODE wRegisterFaceData(wImage image, wDetectParameter parameter, int personalId, out wRegisterResult result)
        {
            var err = NewError();
            // The native call fills the 144-byte block. The object initializer then marks the
            // wrapper as owning, because the pointer constructor leaves it non-owning.
            var block = (Canon.CFRL.RegisterResult*) Module1.@new(144ul);
            Module1.FaceRecognitionRegisterFaceData(this.nativePointer, err, image == null ? null : image.nativePointer, parameter.nativePointer, personalId, block);
            result = new wRegisterResult(block) { isResponsible = true };
            return new wERROR_CODE(err);
        }

        public unsafe wERROR_CODE wDeleteFaceData(string uuid)
        {
            var err = NewError();
            Module1.FaceRecognitionDeleteFaceData(this.nativePointer, err, uuid);
            return new wERROR_CODE(err);
        }

        /// <summary>
        /// Each registration wrapper takes over its element's block.
        /// </summary>
        public unsafe wERROR_CODE wGetAllRegistrations(out wRegistration[] registrations)
        {
            var err = NewError();
            Canon.CFRL.Registration* array;
            int count;
            Module1.FaceRecognitionGetAllRegistrations(this.nativePointer, err, &array, &count);
            registrations = new wRegistration[count];
            for (var i = 0; i < count; i++)
            {
                // Each 40-byte element gets its own block, so five registrations delete 200 bytes
                // at the end.
                var block = (Canon.CFRL.Registration*) Module1.@new(40ul);
                *block = array[i];
                registrations[i] = new wRegistration(block) { isResponsible = true };
            }
            Module1.delete(array, (ulong) (count * 40));
            return new wERROR_CODE(err);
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
