/*
 * Holds one frame's detected faces with its source and target images and timestamp, and classifies
 * the frame by face count: none is Leave, one certified face is Exist, one uncertified face is
 * Spoof, and two or more is Peep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using DetectData;

namespace Atd1Detector.Results
{
    public class DefaultDetectResult : IDetectResult
    {
        public DefaultDetectResult(IEnumerable<IDetectFace> faces = null)
        {
            // A null argument becomes an empty list, so Status sees zero faces and returns Leave.
            if (faces == null) faces = new List<DefaultDetectFace>();
            Faces = faces;
        }

        public RecognizeStatuses Status
        {
            get
            {
                switch (Faces.Count())
                {
                    case 0:
                        return RecognizeStatuses.Leave;
                    case 1:
                        IDetectFace face = Faces.FirstOrDefault();
                        if (face != null && face.Certified) return RecognizeStatuses.Exist;
                        return RecognizeStatuses.Spoof;
                    default:
                        return RecognizeStatuses.Peep;
                }
            }
        }

        public DateTime TimeStamp { get; set; }

        public BitmapSource Source { get; set; }

        public BitmapSource Target { get; set; }

        public IEnumerable<IDetectFace> Faces { get; set; }
    }
}
