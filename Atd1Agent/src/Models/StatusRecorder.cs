/*
 * Turns the stream of recognition statuses into two lines of observation terms, one for presence
 * and one for unauthorized access. Change compares each status with the Recent term of each queue,
 * so a repeated status sends nothing. Begin always ends and sends the previous term before it
 * queues and sends the new one. Finish is the only way to close both open terms without a status
 * change.
 */
using System;
using DetectData;

namespace Atd1Agent.Models
{
    /// <summary>
    /// 在席状態の変化を記録に変えてサーバーに送る。
    /// 離席 (カメラ停止・接続エラーは NONE) の間を Movement、なりすまし (CHECK) と覗き見 (HIT) の間を
    /// UnauthorizedAccess とし、在席に戻るか別の状態になったところで終える。
    /// </summary>
    public class StatusRecorder
    {
        public MovementQueue Movements { get; } = new MovementQueue();

        public UnauthorizedAccessQueue UnauthorizedAccesses { get; } = new UnauthorizedAccessQueue();

        public void Change(RecognizeStatuses status, DateTime at)
        {
            var movement = Movements.Recent;
            switch (status)
            {
                case RecognizeStatuses.AWAY:
                    // A repeated AWAY leaves the running START term alone; coming from NONE or
                    // from no term, the old term is ended first.
                    if (movement.Status != ObservedStatuses.START) Begin(Movements, movement, new Movement(ObservedStatuses.START, at), at);
                    break;
                case RecognizeStatuses.LOST:
                case RecognizeStatuses.ERROR:
                    if (movement.Status != ObservedStatuses.NONE) Begin(Movements, movement, new Movement(ObservedStatuses.NONE, at), at);
                    break;
                case RecognizeStatuses.ARRIVAL:
                    // ARRIVAL only ends the open term. Statuses not named in the switch leave the
                    // movement line unchanged.
                    End(movement, at);
                    break;
            }

            var access = UnauthorizedAccesses.Recent;
            // Example: INANOTHER maps to CHECK, and a second INANOTHER finds a recent CHECK and
            // returns. A following Peep maps to HIT, which ends the CHECK term and begins a HIT
            // term. Any other status maps to INIT and just ends the open term.
            var kind = status == RecognizeStatuses.INANOTHER ? ObservedStatuses.CHECK
                : status == RecognizeStatuses.Peep ? ObservedStatuses.HIT
                : ObservedStatuses.INIT;
            if (access.Status == kind) return;
            if (kind == ObservedStatuses.INIT)
            {
                End(access, at);
                return;
            }
            // observer_id is null when no user is signed in.
            Begin(UnauthorizedAccesses, access, new UnauthorizedAccess(kind, at)
            {
                observer_id = User.ActiveUser?._id,
                observed_at = at.ToString("o")
            }, at);
        }

        /// <summary>
        /// サインアウトの前に、続いている記録を終えて送る
        /// </summary>
        public void Finish(DateTime at)
        {
            End(Movements.Recent, at);
            End(UnauthorizedAccesses.Recent, at);
        }

        private static void Begin<T>(ObservedTermQueue<T> queue, T recent, T term, DateTime at) where T : ObservedTerm
        {
            End(recent, at);
            queue.Enqueue(term);
            // The send result is not checked. A term whose first send failed still has an empty
            // _id, so its End posts it as a new record.
            term.Send();
        }

        /// <summary>
        /// 続いている記録を終える (INIT は記録がないので何もしない)
        /// </summary>
        private static void End(ObservedTerm term, DateTime at)
        {
            // Invalid terms and finished terms are skipped, so a second End on the same term sends
            // nothing.
            if (!term.Valid() || term.finished) return;
            // Only movements are relabelled FINISH. Access terms keep CHECK or HIT and are marked
            // ended by the finished flag alone.
            if (term is Movement) term.Status = ObservedStatuses.FINISH;
            term.Finish(at);
            term.Send();
        }
    }
}
