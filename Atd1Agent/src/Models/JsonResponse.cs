using System.Net;
using System.Web.Script.Serialization;

namespace Atd1Agent.Models
{
    /// <summary>
    /// サーバーの応答 (success, data, message, cause) と通信の結果
    /// </summary>
    public class JsonResponse<T>
    {
        /// <summary>
        /// 通信の結果と HTTP ステータスは WebClientEx が応答の後に設定する
        /// </summary>
        [ScriptIgnore]
        public WebExceptionStatus Status;
        [ScriptIgnore]
        public HttpStatusCode StatusCode;

        public bool success;
        public T data;
        public string message;
        public string cause;
    }
}
