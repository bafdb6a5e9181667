namespace DetectData
{
    public enum RecognizeStatuses
    {
        /// <summary>
        /// The first member, so it is the default value of an unset status.
        /// </summary>
        不明,
        在席,
        離席,
        なりすまし,
        覗き見,
        カメラ接続エラー,
        カメラ停止,
    }
}
