/*
 * Defines a Movement term for the "movements" local path, plus a queue whose Recent yields the
 * latest open, valid movement. A movement counts as valid in the START, NONE or FINISH status.
 * Init and the shorter constructors create terms timestamped now, with the finish time equal to
 * the start time.
 */
using System;
using System.Linq;
using System.Web.Script.Serialization;

namespace Atd1Agent.Models
{
    public class Movement : ObservedTerm
    {
        private const string ApiName = "movements";

        [ScriptIgnore]
        public override string LocalPath
        {
            get { return ApiName; }
        }

        /// <summary>
        /// デフォルト
        /// </summary>
        public static Movement Init
        {
            // Each read creates a new INIT movement timestamped now.
            get { return new Movement(ObservedStatuses.INIT); }
        }
      
        /// <summary>
        /// 初期化
        /// </summary>
        public Movement()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public Movement(ObservedStatuses status)
            : this(status, DateTime.Now)
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public Movement(ObservedStatuses status, DateTime startedAt)
            : this(status, startedAt, startedAt)
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public Movement(ObservedStatuses status, DateTime startedAt, DateTime finishedAt)
            : base(status, startedAt, finishedAt)
        {

        }

        /// <summary>
        /// 有効性
        /// </summary>
        /// <returns>true/false</returns>
        public override bool Valid()
        {
            // INIT and every other status not listed below are invalid.
            var status = Status;
            switch (status)
            {
                case ObservedStatuses.START:
                case ObservedStatuses.NONE:
                case ObservedStatuses.FINISH:
                    return true;
                default:
                    return false;
            }
        }
    }

    public class MovementQueue : ObservedTermQueue<Movement>
    {
        public MovementQueue()
        {
        }

        public MovementQueue(System.Collections.Generic.IEnumerable<Movement> enumerable)
            :base(enumerable)
        {
        }

        /// <summary>
        /// 最新の有効な滞留情報
        /// </summary>
        public override Movement Recent
        {
            get
            {
                // Returns the last queued movement only when it is valid and unfinished. An empty
                // queue or a closed last entry yields a fresh Init movement, so the result is
                // never null.
                var recent = this.LastOrDefault();
                if (recent != null && recent.Valid() && !recent.finished)
                {
                    return recent;
                }
                return Movement.Init;
            }
        }
    }
}
