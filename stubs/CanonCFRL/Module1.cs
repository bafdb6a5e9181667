// Stand-in for Canon's CFRL face-recognition SDK (not served): the native functions that
// FRSDKWrapper calls. Memory comes from the process heap, zero-filled.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Canon.CFRL;

public static unsafe class Module1
{
    public static void* @new(ulong size)
    {
        var p = (byte*) Marshal.AllocHGlobal((IntPtr) (long) Math.Max(size, 1ul));
        for (ulong i = 0; i < size; i++) p[i] = 0;
        return p;
    }

    public static void delete(void* p, ulong size)
    {
        if (p != null) Marshal.FreeHGlobal((IntPtr) p);
    }

    // ---- native string ----

    public static string StringRead(std.cp* s)
    {
        if (s == null || s->Data == null) return string.Empty;
        return Encoding.UTF8.GetString(s->Data, (int) s->Size);
    }

    public static void StringAssign(std.cp* s, string value)
    {
        StringFree(s);
        var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
        s->Data = (byte*) @new((ulong) bytes.Length);
        Marshal.Copy(bytes, 0, (IntPtr) s->Data, bytes.Length);
        s->Size = (ulong) bytes.Length;
    }

    private static void StringFree(std.cp* s)
    {
        if (s->Data != null) delete(s->Data, s->Size);
        s->Data = null;
        s->Size = 0;
    }

    // ---- constructors, copies and destructors of the structs ----

    public static DetectResult* DetectResultConstruct(DetectResult* p)
    {
        *p = default(DetectResult);
        return p;
    }

    public static DetectResult* DetectResultAssign(DetectResult* dst, DetectResult* src)
    {
        *dst = *src;
        return dst;
    }

    public static bool ErrorCodeIsSuccess(ERROR_CODE* p) => p->Category == (int) ErrorCategory.SUCCESS;

    public static void ParameterDestruct(Parameter* p) => StringFree(&p->Path);
    public static void ImageDestruct(Image* p)
    {
        if (p->Data != null) delete(p->Data, p->Length);
        p->Data = null;
        p->Length = 0;
    }
    public static void RegistrationDestruct(Registration* p) => StringFree(&p->Uuid);
    public static void MatchingDataDestruct(MatchingData* p) => RegistrationDestruct(&p->Registration);
    public static void MatchingResultDestruct(MatchingResult* p)
    {
        for (var d = p->Begin; d < p->End; d++) MatchingDataDestruct(d);
        delete(p->Begin, 0);
        p->Begin = p->End = null;
    }
    public static void RegisterResultDestruct(RegisterResult* p) => RegistrationDestruct(&p->Registration);
    public static void TrackingResultDestruct(TrackingResult* p) => StringFree(&p->TrackId);
    public static void FaceDetectionDestruct(FaceDetection* p) { }
    public static void RectDestruct(Rect* p) { }
    public static void PointDestruct(Point* p) { }
    public static void FaceDetectParameterDestruct(FaceDetectParameter* p) { }
    public static void DetectParameterDestruct(DetectParameter* p) { }
    public static void SimilarityParameterDestruct(SimilarityParameter* p) { }
    public static void FacePointDestruct(FacePoint* p) { }
    public static void FeatureResultDestruct(FeatureResult* p) { }

    // ---- the recogniser ----

    private static readonly Dictionary<IntPtr, Recognizer> Recognizers = new Dictionary<IntPtr, Recognizer>();

    private static Recognizer Of(FaceRecognition* self)
    {
        lock (Recognizers)
        {
            Recognizers.TryGetValue((IntPtr) self, out var r);
            return r;
        }
    }

    private static void Set(ERROR_CODE* err, ErrorCategory category, int code = 0)
    {
        err->Category = (int) category;
        err->Code = code;
    }

    public static void FaceRecognitionInitialize(FaceRecognition* self, ERROR_CODE* err, Parameter* parameter)
    {
        var path = StringRead(&parameter->Path);
        if (string.IsNullOrEmpty(path))
        {
            Set(err, ErrorCategory.PARAMETER, 1);
            return;
        }
        lock (Recognizers) Recognizers[(IntPtr) self] = new Recognizer(path);
        Set(err, ErrorCategory.SUCCESS);
    }

    public static void FaceRecognitionTerminate(FaceRecognition* self, ERROR_CODE* err)
    {
        lock (Recognizers) Recognizers.Remove((IntPtr) self);
        Set(err, ErrorCategory.SUCCESS);
    }

    private static bool Ready(FaceRecognition* self, ERROR_CODE* err, Image* image, out Recognizer recognizer)
    {
        recognizer = Of(self);
        if (recognizer == null)
        {
            Set(err, ErrorCategory.PARAMETER, 2);
            return false;
        }
        if (image == null || image->Data == null || image->Width <= 0 || image->Height <= 0 ||
            (image->BytesPerPixel != 1 && image->BytesPerPixel != 3) ||
            image->Length < (ulong) (image->Width * image->Height * image->BytesPerPixel))
        {
            Set(err, ErrorCategory.IMAGE, 1);
            return false;
        }
        return true;
    }

    /// <summary>Finds the faces; *results is a heap array of *count DetectResult.</summary>
    public static void FaceRecognitionDetectFace(FaceRecognition* self, ERROR_CODE* err, Image* image,
        DetectParameter* parameter, DetectResult** results, int* count)
    {
        *results = null;
        *count = 0;
        if (!Ready(self, err, image, out _)) return;
        var faces = Recognizer.Detect(image, parameter);
        *results = (DetectResult*) @new((ulong) (faces.Count * sizeof(DetectResult)));
        for (var i = 0; i < faces.Count; i++) (*results)[i] = faces[i];
        *count = faces.Count;
        Set(err, ErrorCategory.SUCCESS);
    }

    /// <summary>Scores each face against the registrations; *results holds one MatchingResult a face.</summary>
    public static void FaceRecognitionGetSimilarity(FaceRecognition* self, ERROR_CODE* err, Image* image,
        DetectResult* faces, int faceCount, SimilarityParameter* parameter, MatchingResult** results)
    {
        *results = null;
        if (!Ready(self, err, image, out var recognizer)) return;
        *results = (MatchingResult*) @new((ulong) (faceCount * sizeof(MatchingResult)));
        for (var i = 0; i < faceCount; i++)
        {
            var result = &(*results)[i];
            result->Face = faces[i].Face;
            var feature = Recognizer.Feature(image, faces[i].Face.Rect);
            var matches = recognizer.Match(feature, parameter->MaxItemCnt <= 0 ? int.MaxValue : parameter->MaxItemCnt);
            result->Begin = (MatchingData*) @new((ulong) (matches.Count * sizeof(MatchingData)));
            result->End = result->Begin + matches.Count;
            for (var m = 0; m < matches.Count; m++)
            {
                result->Begin[m].SimilarityScore = matches[m].Value;
                matches[m].Key.WriteTo(&result->Begin[m].Registration);
            }
        }
        Set(err, ErrorCategory.SUCCESS);
    }

    public static void FaceRecognitionTrimImage(FaceRecognition* self, ERROR_CODE* err, Image* image,
        FaceDetection* face, Image* trimmed)
    {
        if (!Ready(self, err, image, out _)) return;
        var r = face->Rect;
        int x0 = Math.Max(r.X, 0), y0 = Math.Max(r.Y, 0);
        int x1 = Math.Min(r.X + r.Width, image->Width), y1 = Math.Min(r.Y + r.Height, image->Height);
        if (x1 <= x0 || y1 <= y0)
        {
            Set(err, ErrorCategory.PARAMETER, 3);
            return;
        }
        int bpp = image->BytesPerPixel, w = x1 - x0, h = y1 - y0;
        ImageDestruct(trimmed);
        trimmed->Width = w;
        trimmed->Height = h;
        trimmed->BytesPerPixel = bpp;
        trimmed->Length = (ulong) (w * h * bpp);
        trimmed->Data = (byte*) @new(trimmed->Length);
        for (var y = 0; y < h; y++)
            Buffer.MemoryCopy(image->Data + ((y0 + y) * image->Width + x0) * bpp, trimmed->Data + y * w * bpp, w * bpp, w * bpp);
        Set(err, ErrorCategory.SUCCESS);
    }

    /// <summary>Registers the widest face in the image under a new UUID and saves the dictionary.</summary>
    public static void FaceRecognitionRegisterFaceData(FaceRecognition* self, ERROR_CODE* err, Image* image,
        DetectParameter* parameter, int personalId, RegisterResult* result)
    {
        if (!Ready(self, err, image, out var recognizer)) return;
        var faces = Recognizer.Detect(image, parameter);
        if (faces.Count == 0)
        {
            Set(err, ErrorCategory.REGISTER, 1);
            return;
        }
        var face = faces[0];
        foreach (var f in faces) if (f.Face.Rect.Width > face.Face.Rect.Width) face = f;
        var entry = recognizer.Register(Recognizer.Feature(image, face.Face.Rect), personalId);
        result->Result = face;
        entry.WriteTo(&result->Registration);
        Set(err, ErrorCategory.SUCCESS);
    }

    public static void FaceRecognitionDeleteFaceData(FaceRecognition* self, ERROR_CODE* err, string uuid)
    {
        var recognizer = Of(self);
        if (recognizer == null) Set(err, ErrorCategory.PARAMETER, 2);
        else if (!recognizer.Delete(uuid)) Set(err, ErrorCategory.REGISTER, 2);
        else Set(err, ErrorCategory.SUCCESS);
    }

    /// <summary>*results is a heap array of *count Registration.</summary>
    public static void FaceRecognitionGetAllRegistrations(FaceRecognition* self, ERROR_CODE* err,
        Registration** results, int* count)
    {
        *results = null;
        *count = 0;
        var recognizer = Of(self);
        if (recognizer == null)
        {
            Set(err, ErrorCategory.PARAMETER, 2);
            return;
        }
        var entries = recognizer.Entries;
        *results = (Registration*) @new((ulong) (entries.Count * sizeof(Registration)));
        for (var i = 0; i < entries.Count; i++) entries[i].WriteTo(&(*results)[i]);
        *count = entries.Count;
        Set(err, ErrorCategory.SUCCESS);
    }
}
