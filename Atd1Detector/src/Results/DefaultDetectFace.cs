/*
 * Wraps one SDK detection result as a face record, reporting a rectangle shrunk to 64% of the
 * detected width and 80% of its height around the same center, plus head angles from face parts
 * read once in the constructor. Matching scores are divided by 1000 and keyed by registration id,
 * and Certified compares them with a threshold picked from settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using DetectData;
using FRSDKWrapper;

namespace Atd1Detector.Results
{
    public class DefaultDetectFace : IDetectFace
    {
        internal wDetectResult _detection;
        internal wFacePartsDetection _faceParts;

        public DefaultDetectFace(wDetectResult detectResult, wMatchingData[] matchingDatas = null)
        {
            _detection = detectResult;
            _faceParts = _detection.GetFaceParts();
            Similarities = new Dictionary<string, double>();
            if (matchingDatas != null)
                foreach (wMatchingData matchingData in matchingDatas)
                    Similarities.Add(matchingData.Registration.Uuid, (double)matchingData.SimilarityScore / 1000);
        }

        /// <summary>
        /// Shifts by half the removed width: a rect at X 100 with width 200 gives Width 128 and X
        /// 100 + 36 = 136.
        /// </summary>
        public int X { get { return _detection.Face.Rect.X + (_detection.Face.Rect.Width - Width) / 2; } }

        public int Y { get { return _detection.Face.Rect.Y + (_detection.Face.Rect.Height - Height) / 2; } }

        public int Width { get { return _detection.Face.Rect.Width * 64 / 100; } }

        public int Height { get { return _detection.Face.Rect.Height * 8 / 10; } }

        public Int32Rect Rectangle { get { return new Int32Rect(X, Y, Width, Height); } }

        public Point Center { get { return new Point(X + Width / 2, Y + Height / 2); } }

        public int Confidence { get { return _detection.Face.Likelihood; } }

        public double Pitch { get { return _faceParts.Pitch; } }

        public double Yaw { get { return _faceParts.Yaw; } }

        public double Roll { get { return _faceParts.Roll; } }

        public Point3D Angle { get { return new Point3D(Pitch, Yaw, Roll); } }

        public Dictionary<string, double> Similarities { get; }

        /// <summary>
        /// True when any score strictly exceeds the probability-model cross point if that model is
        /// enabled, otherwise the minimum similarity; with no scores it is false.
        /// </summary>
        public bool Certified { get { return Similarities.Count(sim => sim.Value > (Properties.Settings.Default.EnableProbModel ? Properties.Settings.Default.ProbModelCrossPoint : Properties.Settings.Default.MinFaceSimilarity)) > 0; } }

        public int RightBlink { get; }

        public int LeftBlink { get; }
    }
}
