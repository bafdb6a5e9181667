/*
 * Carries one detection pass: a status, a time stamp, two bitmaps and the faces found, all
 * settable.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace DetectData
{
    public class DetectResult : IDetectResult
    {
        public RecognizeStatuses Status{ get; set; }

        public DateTime TimeStamp{ get; set; }

        public BitmapSource Source{ get; set; }
        public BitmapSource Target{ get; set; }
        public IEnumerable<IDetectFace> Faces{ get; set; }

        /// <summary>
        /// Assigns the caller's sequence to Faces by reference, viewed as IDetectFace.
        /// </summary>
        public void SetFaces(IEnumerable<DetectFace> detectFaces)
        {
            Faces = detectFaces;
        }
    }
}
