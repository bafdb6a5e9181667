// Stand-in for Canon's CFRL face-recognition SDK (not served): the unmanaged structs that
// FRSDKWrapper reads, with the sizes and first fields that the wrapper fixes.
using System.Runtime.InteropServices;

namespace std
{
    /// <summary>Native string: a heap buffer of UTF-8 bytes and its length.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 32)]
    public unsafe struct cp
    {
        [FieldOffset(0)] public byte* Data;
        [FieldOffset(8)] public ulong Size;
    }
}

namespace Canon.CFRL
{
    public enum ErrorCategory { SUCCESS, IMAGE, PARAMETER, LICENSE, REGISTER }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    public struct DetectParameter
    {
        public int MinFaceWidth;
        public int Level;
        public int MaxFaceWidth;
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct FaceDetectParameter
    {
        [FieldOffset(0)] public byte TrackEnable;
        [FieldOffset(4)] public DetectParameter DetectParameter;
    }

    [StructLayout(LayoutKind.Explicit, Size = 48)]
    public struct Parameter
    {
        [FieldOffset(0)] public std.cp Path;
        [FieldOffset(32)] public FaceDetectParameter FaceDetectParameter;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct Rect
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct Point
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Explicit, Size = 20)]
    public struct FaceDetection
    {
        [FieldOffset(0)] public Rect Rect;
        [FieldOffset(16)] public int Likelihood;
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct FacePoint
    {
        [FieldOffset(0)] public Point Point;
    }

    /// <summary>Four 16-byte face points (left zero here) and the pose in degrees.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 84)]
    public struct FacePartsDetection
    {
        [FieldOffset(64)] public float Pitch;
        [FieldOffset(68)] public float Yaw;
        [FieldOffset(72)] public float Roll;
    }

    [StructLayout(LayoutKind.Explicit, Size = 104)]
    public struct DetectResult
    {
        [FieldOffset(0)] public FaceDetection Face;
        [FieldOffset(20)] public FacePartsDetection FaceParts;
    }

    [StructLayout(LayoutKind.Explicit, Size = 40)]
    public struct Registration
    {
        [FieldOffset(0)] public std.cp Uuid;
        [FieldOffset(32)] public int GroupId;
    }

    [StructLayout(LayoutKind.Explicit, Size = 48)]
    public struct MatchingData
    {
        [FieldOffset(0)] public int SimilarityScore;
        [FieldOffset(8)] public Registration Registration;
    }

    /// <summary>The face and its matches, best first, in a heap array from Begin to End.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 48)]
    public unsafe struct MatchingResult
    {
        [FieldOffset(0)] public FaceDetection Face;
        [FieldOffset(24)] public MatchingData* Begin;
        [FieldOffset(32)] public MatchingData* End;
    }

    [StructLayout(LayoutKind.Explicit, Size = 144)]
    public struct RegisterResult
    {
        [FieldOffset(0)] public DetectResult Result;
        [FieldOffset(104)] public Registration Registration;
    }

    [StructLayout(LayoutKind.Explicit, Size = 136)]
    public struct TrackingResult
    {
        [FieldOffset(0)] public std.cp TrackId;
    }

    [StructLayout(LayoutKind.Sequential, Size = 48)]
    public struct FeatureResult
    {
    }

    /// <summary>Pixels row by row without padding, BytesPerPixel bytes each (BGR order for 3).</summary>
    [StructLayout(LayoutKind.Explicit, Size = 40)]
    public unsafe struct Image
    {
        [FieldOffset(0)] public int Width;
        [FieldOffset(4)] public int Height;
        [FieldOffset(8)] public int BytesPerPixel;
        [FieldOffset(16)] public byte* Data;
        [FieldOffset(24)] public ulong Length;
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    public struct SimilarityParameter
    {
        public int MaxItemCnt;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct ERROR_CODE
    {
        public int Category;
        public int Code;
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    public struct FaceRecognition
    {
        public byte Reserved;
    }
}
