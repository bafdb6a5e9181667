/*
 * Separates tracker results, marked by wrapping them as TrackingDetectResult, from detector
 * results and derives a status from both. Enqueue admits a plain DetectResult only when it is more
 * than 500 ms after the Recent entry, while other result types enter at once. CalcStatus reports
 * Peep when enough detector results are Peep; otherwise it reports Presence whenever any tracker
 * result is in the window.
 */
using System.Linq;
using DetectData;

namespace Atd1Detector.Results
{
    internal class TrackingDetectResult : DefaultDetectResult
    {
        /// <summary>
        /// Copies faces, timestamp, source and target, so the wrapper differs from its source only
        /// in type, which CalcStatus tests exactly.
        /// </summary>
        public TrackingDetectResult(DefaultDetectResult result):base(result.Faces)
        {
            TimeStamp = result.TimeStamp;
            Source = result.Source;
            Target = result.Target;
        }
    }

    internal class TrackingDetectResults : DefaultDetectResults
    {
        private const int TrackResultEnqueueInterval = 500;
        public TrackingDetectResults() : base()
        {
        }

        public TrackingDetectResults(DefaultDetectResults defaultDetectResults) : base(defaultDetectResults)
        {
        }

        public override void Enqueue(IDetectResult value)
        {
            if (value == null)
            {
                return;
            }

            // This is an exact type test, so subclasses of DetectResult also skip the 500 ms
            // spacing.
            if (value.GetType() != typeof(DetectResult) || Recent == null)
            {
                base.Enqueue(value);
                return;
            }

            if (Recent.TimeStamp.AddMilliseconds(TrackResultEnqueueInterval) < value.TimeStamp)
            {
                base.Enqueue(value);
            }
        }

        protected override RecognizeStatuses CalcStatus(RecognizeStatuses prev)
        {
            var eyeDetectResultCount = this.Count(result => result.GetType() != typeof(TrackingDetectResult));
            // Example: 10 detector results with PeepRate 0.3 need at least 4 Peep results; with no
            // detector results the test is 0 > 0 and fails.
            if (this.Count(result =>
                    result.Status == RecognizeStatuses.Peep && result.GetType() != typeof(TrackingDetectResult)) >
                eyeDetectResultCount * Properties.Settings.Default.PeepRate)
            {
                return RecognizeStatuses.Peep;
            }

            return this.Count(result => result.GetType() == typeof(TrackingDetectResult)) <= 0
                ? prev
                : RecognizeStatuses.Presence;
        }
    }
}
