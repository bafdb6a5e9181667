/*
 * Keeps a rolling window of frame results in a queue, drops those older than the retention period
 * measured from the newest one, and derives a smoothed overall status from the share of each
 * per-frame status in the window. Enqueue locks the instance, and the copy constructor takes the
 * same lock on its source while reading it. Status and StatusChanged change only when the computed
 * status differs from the current one. ToCsv summarises the window and its latest frame as one
 * comma-separated line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DetectData;

namespace Atd1Detector.Results
{
    class DefaultDetectResults : Queue<IDetectResult>, IDetectResults
    {
        public DefaultDetectResults()
        {
            Status = RecognizeStatuses.None;
            StatusChanged = null;
        }

        /// <summary>
        /// Copies status, last change and most recent result, then only queued results whose exact
        /// runtime type is DefaultDetectResult; base.Enqueue is used so copied items neither trim
        /// the window nor recompute status.
        /// </summary>
        public DefaultDetectResults(DefaultDetectResults defaultDetectResults)
        {
            Status = defaultDetectResults.Status;
            StatusChanged = defaultDetectResults.StatusChanged;
            Recent = defaultDetectResults.Recent;
            lock (defaultDetectResults)
            {
                foreach (IDetectResult result in defaultDetectResults.Where(r => r.GetType() == typeof(DefaultDetectResult))) base.Enqueue(result);
            }
        }

        public RecognizeStatuses Status { get; protected set; }

        public IDetectResult StatusChanged { get; protected set; }

        public IDetectResult Recent { get; private set; }

        public IEnumerable<IDetectResult> Records { get { return this; } }

        public virtual void Enqueue(IDetectResult value)
        {
            try
            {
                Monitor.Enter(this);
                base.Enqueue(value);
                Recent = value;
                int retention = Properties.Settings.Default.RetentionSeconds;
                while (this.Any() && Peek().TimeStamp.AddSeconds(retention) < value.TimeStamp) Dequeue();
                RecognizeStatuses status = CalcStatus(Status);
                if (status != Status)
                {
                    Status = status;
                    // Records the result that caused the latest status change; ToCsv reads its
                    // timestamp.
                    StatusChanged = value;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Tests statuses in the fixed order Peep, Exist, Spoof, Leave, each needing a count
        /// strictly above its rate times the window size; with 10 results and PeepRate 0.3, four
        /// Peep frames give Peep. If none passes, the previous status is kept.
        /// </summary>
        protected virtual RecognizeStatuses CalcStatus(RecognizeStatuses prev)
        {
            var total = this.Count();

            if (this.Count(result => result.Status == RecognizeStatuses.Peep) > total * Properties.Settings.Default.PeepRate) return RecognizeStatuses.Peep;
            if (this.Count(result => result.Status == RecognizeStatuses.Exist) > total * Properties.Settings.Default.ExistRate) return RecognizeStatuses.Exist;
            if (this.Count(result => result.Status == RecognizeStatuses.Spoof) > total * Properties.Settings.Default.SpoofRate) return RecognizeStatuses.Spoof;
            if (this.Count(result => result.Status == RecognizeStatuses.Leave) > total * Properties.Settings.Default.LeaveRate) return RecognizeStatuses.Leave;

            return prev;
        }

        /// <summary>
        /// Joins the change timestamp, status and latest frame size, then per-status counts,
        /// thresholds derived from settings, and per face of the latest frame its geometry, yaw,
        /// roll, confidence and a similarity entry, with double commas between groups. Any
        /// exception is swallowed and, like an empty queue, yields an empty string.
        /// </summary>
        public string ToCsv()
        {
            try
            {
                int all = this.Count();
                int leave = this.Count(result => result.Status == RecognizeStatuses.Leave);
                int exist = this.Count(result => result.Status == RecognizeStatuses.Exist);
                int spoof = this.Count(result => result.Status == RecognizeStatuses.Spoof);
                int peep = this.Count(result => result.Status == RecognizeStatuses.Peep);
                int not = exist + spoof;
                int real = not;
                string statics = string.Format("{0},{1},{2},{3},{4},{5},{6}", this.Count(), leave, not, real, exist, spoof, peep);
                IDetectResult r = this.LastOrDefault();
                if (r != null)
                {
                    string settings = string.Format("{0},{1},{2},{3},{4},{5}", (r.Source.PixelWidth * Properties.Settings.Default.MinFaceWidthRate).ToString("F"), Properties.Settings.Default.MinFaceSimilarity.ToString("F"), all * Properties.Settings.Default.LeaveRate, all * Properties.Settings.Default.ExistRate, all * Properties.Settings.Default.SpoofRate, all * Properties.Settings.Default.PeepRate);
                    int count = r.Faces.Count();
                    string results = count.ToString();
                    // Each face uses its first similarity entry; with none, the key is null and
                    // the value 0.
                    results = r.Faces.Select(face => new { face, max = face.Similarities.FirstOrDefault() })
                        .Select(a => string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", a.face.Center.X.ToString("F"), a.face.Center.Y.ToString("F"), a.face.Width.ToString("F"), a.face.Height.ToString("F"), a.face.Angle.Y.ToString("F"), a.face.Angle.Z.ToString("F"), a.face.Confidence, a.max.Key, a.max.Value.ToString("F")))
                            .Aggregate(results, (current, faceProperties) => current + ",," + faceProperties);
                    return string.Format("{0},{1},{2},{3},,{4},,{5},,{6}", StatusChanged.TimeStamp, Status, r.Source.PixelWidth, r.Source.PixelHeight, statics, settings, results);
                }
            }
            catch { }
            return string.Empty;
        }
    }
}
