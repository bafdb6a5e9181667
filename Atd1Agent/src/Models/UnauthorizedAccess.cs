/*
 * Defines an UnauthorizedAccess term for the "unauthorized_accesses" local path, plus a queue
 * whose Recent yields the latest open, valid entry. Only the CHECK and HIT statuses count as
 * valid. The observer, observation time and safe/confirmed flags are public fields kept for
 * serialization, while LocalPath is excluded from it.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using WeldaLio;
using System.Linq;

namespace Atd1Agent.Models
{
    public class UnauthorizedAccess : ObservedTerm
    {
        private const string ApiName = "unauthorized_accesses";

        public string observer_id;
        public string observed_at;
        public bool safe;
        public bool confirmed; 

        [ScriptIgnore]
        public override string LocalPath
        {
            get { return ApiName; }
        }

        public static UnauthorizedAccess Init
        {
            // Each read creates a new INIT entry timestamped now.
            get { return new UnauthorizedAccess(ObservedStatuses.INIT); }
        }

        public UnauthorizedAccess()
        {
        }
        public UnauthorizedAccess(ObservedStatuses status)
            : this(status, DateTime.Now)
        {
        }

        /// <summary>
        /// The finish time starts out equal to the start time.
        /// </summary>
        public UnauthorizedAccess(ObservedStatuses status, DateTime startedAt)
            : this(status, startedAt, startedAt)
        {
        }

        public UnauthorizedAccess(ObservedStatuses status, DateTime startedAt, DateTime finishedAt)
            : base(status, startedAt, finishedAt)
        {
        }
     
        public override bool Valid()
        {
            var status = Status;
            switch (status)
            {
                case ObservedStatuses.CHECK:
                case ObservedStatuses.HIT:
                    return true;
                default:
                    return false;
            }
        }
    }

    public class UnauthorizedAccessQueue : ObservedTermQueue<UnauthorizedAccess>
    {
        public UnauthorizedAccessQueue()
        {
        }

        public UnauthorizedAccessQueue(System.Collections.Generic.IEnumerable<UnauthorizedAccess> enumerable)
            :base(enumerable)
        {
        }

        public override UnauthorizedAccess Recent
        {
            get
            {
                // An empty queue, an invalid status or a finished last entry yields a fresh Init
                // entry instead of null.
                var recent = this.LastOrDefault();
                if (recent != null && recent.Valid() && !recent.finished)
                {
                    return recent;
                }
                return UnauthorizedAccess.Init;
            }
        }
    }
}
