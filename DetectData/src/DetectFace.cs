/*
 * Holds one detected face: a settable pixel box plus head angles, match scores, a certification
 * flag and blink counts, and derives a rectangle, a center point and a 3D angle from those values
 * each time they are read.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace DetectData
{
    public class DetectFace : IDetectFace
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Int32Rect Rectangle => new Int32Rect(X, Y, Width, Height);
        /// <summary>
        /// Width / 2 is integer division, so X=10, Width=5 gives a center X of 12, not 12.5.
        /// </summary>
        public Point Center => new Point(X + Width / 2, Y + Height / 2);

        /// <summary>
        /// 探索結果の確からしさ。
        /// </summary>
        public int Confidence { get; set; }

        /// <summary>
        /// の値はdegree（角度）
        /// </summary>
        public double Pitch { get; set; }

        public double Yaw { get; set; }
        public double Roll { get; set; }

        /// <summary>
        /// Packs the angles as X=Pitch, Y=Yaw, Z=Roll.
        /// </summary>
        public Point3D Angle => new Point3D(Pitch, Yaw, Roll);


        /// <summary>
        /// 類似度。
        /// キーは名前、値は 0.0 ～ 1.0 の範囲で類似度
        /// </summary>
        public Dictionary<string, double> Similarities { get; set; }

        /// <summary>
        /// 本人性が認証されたらTrue。
        /// </summary>
        public bool Certified { get; set; }

        /// <summary>
        /// 右目のまばたき数。
        /// </summary>
        public int RightBlink { get; set; }

        /// <summary>
        /// 左目のまばたき数。
        /// </summary>
        public int LeftBlink { get; set; }
    }
}
