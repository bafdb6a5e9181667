/*
 * Exposes a current status, the latest and status-change results, and all recorded results.
 */
using System.Collections.Generic;

namespace DetectData
{
    public interface IDetectResults
    {
        RecognizeStatuses Status { get; }
        IDetectResult StatusChanged { get; }
        IDetectResult Recent { get; }
        IEnumerable<IDetectResult> Records { get; }
    }
}
