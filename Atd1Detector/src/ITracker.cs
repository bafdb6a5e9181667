using DetectData;


namespace Atd1Detector
{
    /// <summary>
    /// Three-step level, highest first.
    /// </summary>
    public enum Level3 { 高,中,低 }
    /// <summary>
    /// Five-step level, highest first.
    /// </summary>
    public enum Level5 { 高,高中,中,中低,低 }
    public enum DetectSensitivityLevel { High, Middle, Low }
    /// <summary>
    /// Speed setting for processing.
    /// </summary>
    public enum Performance
    {
        /// <summary>
        /// 早い
        /// </summary>
        High,
        /// <summary>
        /// 遅い
        /// </summary>
        Low
    }
    /// <summary>
    /// Device lifecycle and operating mode; Tracking selects the tracking-style recognition.
    /// </summary>
    public enum DetectionMode
    {
        /// <summary>
        /// 停止中
        /// </summary>
        Stop,
        /// <summary>
        /// 起動中
        /// </summary>
        Init,
        /// <summary>
        /// 撮影中
        /// </summary>
        Take,
        /// <summary>
        /// 登録中
        /// </summary>
        Regist,
        /// <summary>
        /// 認証中
        /// </summary>
        Detect,
        /// <summary>
        /// トラッキング型認証中
        /// </summary>
        Tracking,

        // 呼び出し側の英語名
        SEARCH = Init,
        CAPTURE = Take,
        REGIST = Regist,
        DETECT = Detect,
        TRACKING = Tracking
    }
}
