/*
 * Defines an observation kept as a term with a start and an end, sent to the server as JSON under
 * the subclass's LocalPath. The first Send posts the record and stores the returned _id; later
 * Sends put the whole object to LocalPath/_id. Finish only sets the end time and the finished
 * flag, so a Send must follow it for the end to reach the server. ObservedTermQueue keeps terms in
 * arrival order and leaves it to subclasses which one is Recent.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Atd1Agent.Connections;
using WeldaLio;

namespace Atd1Agent.Models
{
    /// <summary>
    /// 観測した期間の記録。LocalPath の API に作成 (POST) し、終了を更新 (PUT) する。
    /// </summary>
    public abstract class ObservedTerm
    {
        /// <summary>
        /// Empty until a send succeeds with an _id in the reply; Send uses it to choose between
        /// POST and PUT.
        /// </summary>
        public string _id;
        public ObservedStatuses status;
        public string started_at;
        public string finished_at;
        public bool finished;

        /// <summary>
        /// A property view of the status field; ScriptIgnore keeps it out of the JSON, so status is
        /// serialized only once.
        /// </summary>
        [ScriptIgnore]
        public ObservedStatuses Status
        {
            get { return status; }
            set { status = value; }
        }

        [ScriptIgnore]
        public abstract string LocalPath { get; }

        protected ObservedTerm()
        {
        }

        protected ObservedTerm(ObservedStatuses status, DateTime startedAt, DateTime finishedAt)
        {
            this.status = status;
            // Times are kept in round-trip "o" form, which preserves the DateTime kind or offset
            // in the sent text.
            this.started_at = startedAt.ToString("o");
            this.finished_at = finishedAt.ToString("o");
        }

        public abstract bool Valid();

        /// <summary>
        /// 終了する
        /// </summary>
        public void Finish(DateTime finishedAt)
        {
            finished_at = finishedAt.ToString("o");
            finished = true;
        }

        /// <summary>
        /// サーバーに送る。初回は作成して _id を受け取り、以後は更新する。
        /// </summary>
        public bool Send()
        {
            var certification = Certification.Active;
            // With no active certification nothing is sent, and a new term keeps an empty _id.
            if (certification == null) return false;
            // Both requests send the whole object, so every serialized field goes to the server on
            // each update.
            var response = string.IsNullOrEmpty(_id)
                ? WebClientEx.Instance.Post<Dictionary<string, object>>(certification.GetApi(LocalPath), this)
                : WebClientEx.Instance.Put<Dictionary<string, object>>(certification.GetApi(LocalPath + "/" + _id), this);
            if (!response.success)
            {
                Logging.error("記録送信_失敗 : " + LocalPath + " " + response.message);
                return false;
            }
            // Only a reply that carries an _id changes it, so an update reply without one keeps
            // the existing id.
            if (response.data != null && response.data.ContainsKey("_id")) _id = response.data["_id"].ToString();
            return true;
        }
    }

    /// <summary>
    /// 観測記録の列。Recent は続いている最新の記録。
    /// </summary>
    public abstract class ObservedTermQueue<T> : Queue<T> where T : ObservedTerm
    {
        protected ObservedTermQueue()
        {
        }

        protected ObservedTermQueue(IEnumerable<T> enumerable)
            : base(enumerable)
        {
        }

        public abstract T Recent { get; }
    }
}
