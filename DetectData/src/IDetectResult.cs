/*
 * Read-only view of one detection pass: status, time stamp, two bitmaps and detected faces,
 * implemented by DetectResult.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace DetectData
{
    public interface IDetectResult
    {
        RecognizeStatuses Status { get; }
        DateTime TimeStamp { get; }
        BitmapSource Source { get; }
        BitmapSource Target { get; }
        IEnumerable<IDetectFace> Faces { get; }
    }
}
