namespace Atd1Agent.Models
{
    /// <summary>
    /// 観測記録の状態
    /// </summary>
    public enum ObservedStatuses
    {
        /// <summary>
        /// 記録なし
        /// </summary>
        INIT,
        /// <summary>
        /// 離席の開始
        /// </summary>
        START,
        /// <summary>
        /// カメラが止まり在席が分からない
        /// </summary>
        NONE,
        /// <summary>
        /// 終了
        /// </summary>
        FINISH,
        /// <summary>
        /// 本人以外 (なりすまし) の確認
        /// </summary>
        CHECK,
        /// <summary>
        /// 覗き見の検知
        /// </summary>
        HIT
    }
}
