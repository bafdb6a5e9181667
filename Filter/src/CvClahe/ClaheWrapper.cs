/*
 * ClaheApply in Module1 reads these settings; the explicit offsets 0, 8 and 12 fill all 16 bytes
 * with no gap.
 */
using System.Runtime.InteropServices;

namespace CvClahe
{
    /// <summary>
    /// CLAHE の設定 (16 バイト): クリップ上限と、画像を分けるタイルの数。
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct ClaheWrapper
    {
        [FieldOffset(0)] public double ClipLimit;
        [FieldOffset(8)] public int TilesX;
        [FieldOffset(12)] public int TilesY;
    }
}
