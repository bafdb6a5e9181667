/*
 * Provides a zero-filling allocator, CLAHE contrast equalization and a colour-histogram face
 * tracker. The image routines take packed 3-byte BGR pixels with a row stride of width*3. CLAHE
 * builds one lookup table per tile and then blends four tables for each pixel. The tracker is set
 * up with CvTrackerConstruct, started with TrackerStart, then moved once per frame with
 * TrackerTrack.
 */
using System;
using System.Runtime.InteropServices;
using CvClahe;
using CvWrapper;

/// <summary>
/// Filter のネイティブ部: メモリ確保、CLAHE、顔追跡。
/// </summary>
internal static unsafe class Module1
{
    internal static void* @new(ulong size)
    {
        // AllocHGlobal does not clear memory, so the loop below zero-fills it; a size of 0 still
        // allocates one byte.
        var p = (byte*) Marshal.AllocHGlobal((IntPtr) (long) Math.Max(size, 1ul));
        for (ulong i = 0; i < size; i++) p[i] = 0;
        return p;
    }

    internal static void delete(void* p, ulong size)
    {
        // A null pointer is skipped, so deleting null does nothing.
        if (p != null) Marshal.FreeHGlobal((IntPtr) p);
    }

    #region CLAHE

    /// <summary>クリップ上限 2.0、8x8 タイル</summary>
    internal static ClaheWrapper* ClaheWrapperConstruct(ClaheWrapper* p)
    {
        p->ClipLimit = 2.0;
        p->TilesX = 8;
        p->TilesY = 8;
        return p;
    }

    /// <summary>
    /// Integer luma with weights 29, 150 and 77 on B, G and R, which sum to 256, plus 128 for
    /// rounding; white gives (255*256+128)&gt;&gt;8 = 255.
    /// </summary>
    private static int Luma(byte* p) => (p[0] * 29 + p[1] * 150 + p[2] * 77 + 128) >> 8;

    /// <summary>
    /// 輝度にコントラスト制限付き適応ヒストグラム平坦化をかけ、輝度の変化分を BGR の各チャンネルに足す。
    /// </summary>
    internal static void ClaheApply(ClaheWrapper* clahe, byte* bgr, int width, int height)
    {
        if (width <= 0 || height <= 0) return;
        // Tile counts are capped at the image size, so every tile gets at least one pixel in each
        // direction.
        int tx = Math.Min(clahe->TilesX, width), ty = Math.Min(clahe->TilesY, height);
        var luts = new byte[tx * ty, 256];
        for (var j = 0; j < ty; j++)
        for (var i = 0; i < tx; i++)
        {
            // Integer division makes the tiles cover the image exactly; width 100 with 8 tiles
            // gives edges 0, 12, 25, 37, 50, 62, 75, 87, 100.
            int x0 = i * width / tx, x1 = (i + 1) * width / tx, y0 = j * height / ty, y1 = (j + 1) * height / ty;
            var area = (x1 - x0) * (y1 - y0);
            var hist = new double[256];
            for (var y = y0; y < y1; y++)
            for (var x = x0; x < x1; x++)
                hist[Luma(bgr + (y * width + x) * 3)]++;
            // The clip height scales with tile area: a 12x12 tile with limit 2.0 clips each bin at
            // 2*144/256 = 1.125, and the clip never drops below 1.
            var clip = Math.Max(1.0, clahe->ClipLimit * area / 256);
            // Counts above the clip are removed and spread evenly over all 256 bins, so the
            // histogram total stays equal to the tile area.
            double excess = 0;
            for (var v = 0; v < 256; v++)
            {
                if (hist[v] <= clip) continue;
                excess += hist[v] - clip;
                hist[v] = clip;
            }
            // Since the final cdf equals area, the table maps each luma to its clipped cumulative
            // share on 0..255, ending at 255.
            double cdf = 0;
            for (var v = 0; v < 256; v++)
            {
                cdf += hist[v] + excess / 256;
                luts[j * tx + i, v] = (byte) Math.Min(255, Math.Round(cdf * 255 / area));
            }
        }
        for (var y = 0; y < height; y++)
        {
            // タイル中心の間で双線形補間する
            var fy = (y + 0.5) * ty / height - 0.5;
            // Near the edges fy goes below 0 or above ty-1, and the clamps let those rows use only
            // the nearest tile row; with height 80 and 8 tiles, y = 0 gives fy = -0.45, so j0 = 0
            // and wy = 0.
            var j0 = Math.Max(0, (int) Math.Floor(fy));
            var j1 = Math.Min(ty - 1, j0 + 1);
            var wy = Math.Min(1, Math.Max(0, fy - j0));
            for (var x = 0; x < width; x++)
            {
                var fx = (x + 0.5) * tx / width - 0.5;
                var i0 = Math.Max(0, (int) Math.Floor(fx));
                var i1 = Math.Min(tx - 1, i0 + 1);
                var wx = Math.Min(1, Math.Max(0, fx - i0));
                var p = bgr + (y * width + x) * 3;
                var l = Luma(p);
                var mapped = (1 - wy) * ((1 - wx) * luts[j0 * tx + i0, l] + wx * luts[j0 * tx + i1, l])
                             + wy * ((1 - wx) * luts[j1 * tx + i0, l] + wx * luts[j1 * tx + i1, l]);
                // The luma change is added equally to B, G and R, each clamped to 0..255, instead
                // of replacing the pixel with the mapped luma.
                var delta = (int) Math.Round(mapped) - l;
                for (var c = 0; c < 3; c++) p[c] = (byte) Math.Min(255, Math.Max(0, p[c] + delta));
            }
        }
    }

    #endregion

    #region 顔追跡

    /// <summary>
    /// Only the thresholds and the flag are set; the window and Hist keep their contents until
    /// TrackerStart.
    /// </summary>
    internal static CvTracker* CvTrackerConstruct(CvTracker* p, double maxHistDist, double minSkinRatio)
    {
        p->Tracking = 0;
        p->MaxHistDist = maxHistDist;
        p->MinSkinRatio = minSkinRatio;
        return p;
    }

    internal static void CvTrackerDestruct(CvTracker* p)
    {
        // Nothing is freed here; this only stops tracking.
        p->Tracking = 0;
    }

    /// <summary>
    /// A pixel falls into hue step (22.5 degrees)*4 plus saturation/64 on a 0..255 scale. Pure red
    /// (B0, G0, R255) has h 0 and s 255, giving bin 3; grey and black give bin 0.
    /// </summary>
    private static int Bin(byte* p)
    {
        int b = p[0], g = p[1], r = p[2];
        int max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
        var s = max == 0 ? 0 : (max - min) * 255 / max;
        double h = 0;
        if (max != min)
        {
            if (max == r) h = 60.0 * (g - b) / (max - min);
            else if (max == g) h = 120 + 60.0 * (b - r) / (max - min);
            else h = 240 + 60.0 * (r - g) / (max - min);
            if (h < 0) h += 360;
        }
        return Math.Min(15, (int) (h / 22.5)) * 4 + Math.Min(3, s / 64);
    }

    /// <summary>YCrCb の肌色範囲 (Cr 133-173, Cb 77-127)</summary>
    private static bool IsSkin(byte* p)
    {
        double b = p[0], g = p[1], r = p[2];
        // B100, G120, R200 gives Y≈141.6, Cr≈169.6 and Cb≈104.5, which counts as skin.
        var y = 0.299 * r + 0.587 * g + 0.114 * b;
        var cr = (r - y) * 0.713 + 128;
        var cb = (b - y) * 0.564 + 128;
        return cr >= 133 && cr <= 173 && cb >= 77 && cb <= 127;
    }

    private static void Clamp(ref int x, ref int y, int w, int h, int width, int height)
    {
        // Callers cap w and h at the image size first, so width - w and height - h are never
        // negative.
        x = Math.Max(0, Math.Min(x, width - w));
        y = Math.Max(0, Math.Min(y, height - h));
    }

    /// <summary>窓の正規化ヒストグラムと肌色率</summary>
    private static double Measure(byte* bgr, int width, int x, int y, int w, int h, float* hist)
    {
        // The window must already lie inside the image, because nothing here checks bounds.
        for (var i = 0; i < CvTracker.Bins; i++) hist[i] = 0;
        var skin = 0;
        for (var j = y; j < y + h; j++)
        for (var i = x; i < x + w; i++)
        {
            var p = bgr + (j * width + i) * 3;
            hist[Bin(p)]++;
            if (IsSkin(p)) skin++;
        }
        var area = (float) (w * h);
        for (var i = 0; i < CvTracker.Bins; i++) hist[i] /= area;
        return skin / (double) area;
    }

    internal static double SkinRatio(byte* bgr, int width, int height, int x, int y, int w, int h)
    {
        // This uses the same capping and clamping as TrackerStart, but the histogram goes to a
        // stack buffer and is thrown away.
        w = Math.Min(w, width);
        h = Math.Min(h, height);
        if (w <= 0 || h <= 0) return 0;
        Clamp(ref x, ref y, w, h, width, height);
        var hist = stackalloc float[CvTracker.Bins];
        return Measure(bgr, width, x, y, w, h, hist);
    }

    /// <summary>顔の窓の色ヒストグラムを覚えて追跡を始める。肌色率が下限に届かなければ始めない。</summary>
    internal static bool TrackerStart(CvTracker* p, byte* bgr, int width, int height, int x, int y, int w, int h)
    {
        // The flag is cleared first, so every early return leaves the tracker stopped.
        p->Tracking = 0;
        w = Math.Min(w, width);
        h = Math.Min(h, height);
        if (w <= 0 || h <= 0) return false;
        Clamp(ref x, ref y, w, h, width, height);
        p->X = x;
        p->Y = y;
        p->Width = w;
        p->Height = h;
        // Hist and the window are overwritten before the skin check, so a failed start still
        // replaces them.
        p->Tracking = (byte) (Measure(bgr, width, x, y, w, h, p->Hist) >= p->MinSkinRatio ? 1 : 0);
        return p->Tracking != 0;
    }

    /// <summary>
    /// 逆投影の重心へ窓を動かし (ミーンシフト)、動いた先のヒストグラムの距離 (Bhattacharyya) が上限を
    /// 超えるか肌色率が下限を下回れば見失う。
    /// </summary>
    internal static bool TrackerTrack(CvTracker* p, byte* bgr, int width, int height)
    {
        if (p->Tracking == 0) return false;
        int w = p->Width, h = p->Height, x = p->X, y = p->Y;
        // A stored window larger than the frame cannot be clamped inside it, so tracking stops.
        if (w > width || h > height)
        {
            p->Tracking = 0;
            return false;
        }
        // At most 20 mean-shift steps; the loop stops early when the window doesn't move or no
        // pixel in the search area has a nonzero weight.
        for (var iteration = 0; iteration < 20; iteration++)
        {
            // 窓の倍の範囲で重心を取る
            int sx0 = Math.Max(0, x - w / 2), sy0 = Math.Max(0, y - h / 2);
            int sx1 = Math.Min(width, x + w + w / 2), sy1 = Math.Min(height, y + h + h / 2);
            double sum = 0, mx = 0, my = 0;
            for (var j = sy0; j < sy1; j++)
            for (var i = sx0; i < sx1; i++)
            {
                // The weight is the stored share of the pixel's bin, so colours common in the
                // start window pull the centroid toward them.
                var weight = p->Hist[Bin(bgr + (j * width + i) * 3)];
                sum += weight;
                mx += weight * i;
                my += weight * j;
            }
            if (sum <= 0) break;
            // The centroid becomes the window centre; with w = 40 and a centroid x of 120.2, nx =
            // round(120.2 - 19.5) = 101.
            int nx = (int) Math.Round(mx / sum - (w - 1) / 2.0), ny = (int) Math.Round(my / sum - (h - 1) / 2.0);
            Clamp(ref nx, ref ny, w, h, width, height);
            if (nx == x && ny == y) break;
            x = nx;
            y = ny;
        }
        // The moved window is kept even if the checks below stop tracking.
        p->X = x;
        p->Y = y;
        var hist = stackalloc float[CvTracker.Bins];
        var skinRatio = Measure(bgr, width, x, y, w, h, hist);
        // This is the Bhattacharyya coefficient of the two normalized histograms. Identical
        // histograms give 1 and a distance of 0, and Max(0, ...) keeps rounding above 1 out of the
        // square root.
        double bc = 0;
        for (var i = 0; i < CvTracker.Bins; i++) bc += Math.Sqrt(hist[i] * p->Hist[i]);
        if (Math.Sqrt(Math.Max(0, 1 - bc)) > p->MaxHistDist || skinRatio < p->MinSkinRatio) p->Tracking = 0;
        return p->Tracking != 0;
    }

    #endregion
}
