/*
 * Sends JSON requests to an HTTP API and turns each outcome into a JsonResponse<T>, whether the
 * machine is offline, the transfer fails or the server returns an error body. Get, Post, Put and
 * Delete all pass through UploadJson. UploadJson sets headers, calls DownloadString or
 * UploadString, deserializes the body, and then stamps the transfer status and HTTP status on the
 * result. GetWebRequest attaches one static cookie container to every HttpWebRequest, so a cookie
 * set by one call is sent by later calls. Constructing an instance also changes the process-wide
 * TLS and proxy settings and replaces the static Cookies and Instance.
 */
using Atd1Agent.Models;
using Atd1Agent.Utils;
using WeldaLio;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;

namespace Atd1Agent.Connections
{
    public class WebClientEx : WebClient
    {
        /// <summary>
        /// One serializer per instance, used both to encode request bodies and to decode responses.
        /// </summary>
        readonly JavaScriptSerializer _jsonSerializer = new JavaScriptSerializer();

        /// <summary>
        /// Shared by all instances but replaced by every constructor call, so creating a new client
        /// drops all cookies held so far.
        /// </summary>
        internal static CookieContainer Cookies = new CookieContainer();

        /// <summary>
        /// The static initializer's construction already assigns itself here, and any later
        /// construction replaces it with the newest client.
        /// </summary>
        public static WebClientEx Instance = new WebClientEx();

        public WebClientEx(string proxyUserName = null, string proxyPassword = null)
        {
            // TLS1.1,TLS1.2を使用する
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // The limit counts characters: 1024 * 1024 * 5 = 5,242,880. A longer response makes
            // Deserialize throw, which UploadJson reports through its outer catch.
            _jsonSerializer.MaxJsonLength = 1024 * 1024 * 5; // 5Mbyte
            Encoding = Encoding.UTF8; // レスポンスがUTF-8のためここで設定

            var defaultProxy = WebRequest.GetSystemWebProxy();
            // Credentials are applied only when both the user name and the password are non-blank;
            // if either is missing, the system proxy is used without credentials set here.
            if (!(string.IsNullOrWhiteSpace(proxyUserName) || string.IsNullOrWhiteSpace(proxyPassword)))
            {
                defaultProxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword);
            }
            // DefaultWebProxy and SecurityProtocol are static, so these assignments affect every
            // request in the process, not only this client.
            WebRequest.DefaultWebProxy = defaultProxy;
            Cookies = new CookieContainer();
            Instance = this;
        }

        /// <summary>
        /// HttpWebRequest対応のため継承
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        protected override WebRequest GetWebRequest(Uri address)
        {
            // WebClient calls this for every request. Only an HttpWebRequest gets the shared
            // cookie container, and its redirects are not followed automatically.
            WebRequest request = base.GetWebRequest(address);
            var httpWebRequest = request as HttpWebRequest;
            if (httpWebRequest != null)
            {
                // Create Cookie Container
                httpWebRequest.CookieContainer = Cookies;
                // AllowAutoRedirect
                httpWebRequest.AllowAutoRedirect = false;
            }
            return request;
        }

        public static bool Online
        {
            get
            {
                // True when a network interface is up; this does not prove the API host is
                // reachable.
                return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            }
        }

        /// <summary>
        /// 認証トークン
        /// </summary>
        public string AuthenticityToken { get; set; }


        /// <summary>
        /// JSONをGETする
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public JsonResponse<T> Get<T>(Uri url, NameValueCollection param)
        {
            // GET sends no body, and param becomes the query string.
            return this.UploadJson<T>(url, "GET", null, param);
        }

        /// <summary>
        /// JSONをPost(送信前にjsonシリアライズ：レスポンスをJSONデシリアライズ)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResponse<T> Post<T>(Uri url, object data)
        {
            return this.UploadJson<T>(url, "POST", data);
        }

        /// <summary>
        /// JSONをPut(送信前にjsonシリアライズ：レスポンスをJSONデシリアライズ)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResponse<T> Put<T>(Uri url, object data)
        {
            return this.UploadJson<T>(url, "PUT", data);
        }

        /// <summary>
        /// JSONをDelete(送信前にjsonシリアライズ：レスポンスをJSONデシリアライズ)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResponse<T> Delete<T>(Uri url, object data = null)
        {
            return this.UploadJson<T>(url, "DELETE", data);
        }

        /// <summary>
        /// Jsonを送受信する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public JsonResponse<T> UploadJson<T>(Uri url, string method, object data = null, NameValueCollection param = null)
        {
            // Status and code start as Success and OK; only a WebException changes them.
            JsonResponse<T> result = new JsonResponse<T>();
            var status = WebExceptionStatus.Success;
            var statusCode = HttpStatusCode.OK;

            // Returns before any header or logging work, so this case leaves nothing in the log.
            if (!Online)
            {
                result.Status = WebExceptionStatus.ConnectFailure;
                result.message = "通信失敗";
                result.cause = "インターネットに接続できません。";
                return result; // 直ちにリターン
            }

            try
            {
                string response = string.Empty;

                // add header.
                try
                {
                    var osInfo = Environment.OSVersion;
                    var attributeP = (AssemblyProductAttribute)
                        Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyProductAttribute));
                    var attributeV = (AssemblyFileVersionAttribute)
                        Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyFileVersionAttribute));

                    // Produces "Product/FileVersion (OS version string)". A missing assembly
                    // attribute throws NullReferenceException, which is not a WebException and
                    // lands in the outer catch.
                    this.Headers.Set("User-Agent", string.Format(@"{0}/{1} ({2})", attributeP.Product, attributeV.Version, osInfo.ToString()));
                    this.Headers.Set("Content-Type", "application/json");
                    // Headers persist on the instance between calls; the finally removes only
                    // Content-Type, so User-Agent and X-CSRF-Token stay set.
                    this.Headers.Set("X-CSRF-Token", this.AuthenticityToken);
                    // Replaced on every call, so the non-GET verbs, which pass no param, send no
                    // leftover query from an earlier GET.
                    this.QueryString = param;
                    // GETのときは別途
                    if (method == "GET")
                    {
                        response = this.DownloadString(url);
                    }
                    else
                    {
                        string text = string.Empty;
                        if (data != null)
                        {
                            text = _jsonSerializer.Serialize(data);
                        }
                        // A null data sends an empty string body, not the JSON literal null.
                        response = this.UploadString(url, method, text);
                    }
                }
                catch(WebException we)
                {
                    // The server's error body is kept only when it is JSON. It is then
                    // deserialized below and replaces result, so the message and cause set here
                    // are lost unless the body carries its own.
                    status = we.Status;
                    result.message = "通信失敗";
                    result.cause = we.Message;

                    var response2 = we.Response as HttpWebResponse;
                    if (response2 != null)
                    {
                        statusCode = response2.StatusCode;
                        if (response2.ContentType.StartsWith("application/json"))
                        {
                            var bytes = DataConverter.GetBytes(response2.GetResponseStream());
                            response = Encoding.UTF8.GetString(bytes);
                        }
                    }
                }
                finally
                {
                    // remove header.
                    this.Headers.Remove("Content-Type");
                }

                if (!string.IsNullOrEmpty(response))
                {
                    // Replaces result entirely. Invalid or oversized JSON throws to the outer
                    // catch, which writes into the earlier object instead.
                    result = _jsonSerializer.Deserialize<JsonResponse<T>>(response);
                    Logging.info(string.Format(@"{0} {1} => 成功", method, url));
                    Logging.debug(string.Format(@"{0} {1} => 成功 : {2}", method, url, response));
                }
            }
            catch (Exception e)
            {
                // status is not changed here, so a failure that is not a WebException keeps
                // Success and is logged only by this line.
                result.message = "通信失敗";
                result.cause = e.Message;
                Logging.error(string.Format(@"{0} {1} => {2} : {3}", method, url, result.message, result.cause));
            }

            // Stamped after deserialization because Deserialize replaces result; setting these
            // earlier would lose them.
            result.Status = status;
            result.StatusCode = statusCode;

            // 正常終了以外は詳細系をログに吐く
            if (status != WebExceptionStatus.Success)
            {
                // Repeats the message and cause for every transfer failure, including ones whose
                // error body deserialized.
                Logging.error(string.Format(@"{0} {1} => {2} : {3}", method, url, result.message, result.cause));
            }

            return result;
        }

    }
}
