using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace DetectData
{
    public interface IDetectFace
    {
        int X { get; }
        int Y { get; }
        int Width { get; }
        int Height { get; }
        /// <summary>
        /// Expected to match X, Y, Width and Height.
        /// </summary>
        Int32Rect Rectangle { get; }
        /// <summary>
        /// Read as whole-pixel position, so odd sizes round down.
        /// </summary>
        Point Center { get; }

        /// <summary>
        /// の値はdegree（角度）
        /// </summary>
        double Pitch { get; }
        double Yaw { get; }
        double Roll { get; }
        /// <summary>
        /// Carries Pitch, Yaw and Roll in the X, Y and Z slots, all in degrees.
        /// </summary>
        Point3D Angle { get; }

        /// <summary>
        /// 類似度。
        /// キーは名前、値は 0.0 ～ 1.0 の範囲で類似度
        /// </summary>
        Dictionary<string, double> Similarities { get; }

        /// <summary>
        /// 探索結果の確からしさ。
        /// </summary>
        int Confidence { get; }

        /// <summary>
        /// 本人性が認証されたらTrue。
        /// </summary>
        bool Certified { get; }

        /// <summary>
        /// 右目のまばたき数。
        /// </summary>
        int RightBlink { get; }

        /// <summary>
        /// 左目のまばたき数。
        /// </summary>
        int LeftBlink { get; }
    }

}
