/*
 * Module1 fills and reads this state. TrackerStart sets the window and the reference Hist, and
 * TrackerTrack moves the window and clears Tracking once the face is lost.
 */
using System.Runtime.InteropServices;

namespace CvWrapper
{
    /// <summary>
    /// 顔追跡の状態 (352 バイト)。先頭バイトが追跡中フラグ。顔の色ヒストグラム (色相16 x 彩度4) を
    /// 逆投影し、ミーンシフトで追跡窓を動かす。
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 352)]
    public unsafe struct CvTracker
    {
        public const int Bins = 64;

        [FieldOffset(0)] public byte Tracking;
        /// <summary>これを超えるヒストグラム距離で見失う</summary>
        [FieldOffset(8)] public double MaxHistDist;
        /// <summary>これを下回る肌色率で見失う</summary>
        [FieldOffset(16)] public double MinSkinRatio;
        [FieldOffset(24)] public int X;
        [FieldOffset(28)] public int Y;
        [FieldOffset(32)] public int Width;
        [FieldOffset(36)] public int Height;
        /// <summary>
        /// Each bin holds a fraction of the window's pixels, so the 64 values sum to 1.
        /// </summary>
        [FieldOffset(48)] public fixed float Hist[Bins];
    }
}
