/*
 * Lists recognition states under Japanese names, then English aliases that reuse those same
 * values.
 */
namespace DetectData
{
    public enum RecognizeStatuses
    {
        不明,
        在席,
        離席,
        なりすまし,
        覗き見,
        カメラ接続エラー,
        カメラ停止,
        /// <summary>
        /// 顔追跡中 (在席の判定前)
        /// </summary>
        FaceTracking,

        // 呼び出し側の英語名
        None = 不明,
        UNKNOWN = 不明,
        Exist = 在席,
        /// <summary>
        /// Exist, Presence and ARRIVAL all equal 在席, which is 1.
        /// </summary>
        Presence = 在席,
        ARRIVAL = 在席,
        Leave = 離席,
        AWAY = 離席,
        Spoof = なりすまし,
        INANOTHER = なりすまし,
        Peep = 覗き見,
        ERROR = カメラ接続エラー,
        LOST = カメラ停止,
    }
}
