/*
 * Holds sign-in credentials and server connection settings copied from a SettingData, builds
 * request URIs from them, and sends sign-in, sign-in check and sign-out requests. The authority
 * (scheme, host and optional port) is built once and cached. GetApi appends version, tenant and a
 * path to that authority, and GetHomeUri adds a reentry key obtained through Get. Post stores the
 * instance in the static Active before sending, and each request method updates Success from its
 * response. A request that throws is logged and returned as a response carrying only the exception
 * message.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Atd1Agent.Connections;
using Atd1Agent.Settings;
using WeldaLio;
using System.Web.Script.Serialization;

namespace Atd1Agent.Models
{
    public class Certification
    {
        [ScriptIgnore]
        public bool Success;

        [ScriptIgnore]
        private Uri _authority;

        [ScriptIgnore]
        public string Protocol;

        [ScriptIgnore]
        public string Host;

        [ScriptIgnore]
        public string Port;

        [ScriptIgnore]
        public string version;

        [ScriptIgnore]
        public string tenant;

        /// <summary>
        /// These three unmarked fields are the only instance members JavaScriptSerializer writes,
        /// so serializing this object yields just the account, password and MAC address.
        /// </summary>
        public string account;
        public string password;
        public string mac_address;

        [ScriptIgnore]
        public bool UseAutenticationProxy;
        [ScriptIgnore]
        public string ProxyAccount;
        [ScriptIgnore]
        public string ProxyPassword;

        [ScriptIgnore]
        public Uri Authority
        {
            // Built on first read and then cached, so later changes to Protocol, Host or Port do
            // not change it.
            get { return _authority != null ? _authority : (_authority = GetAuthority(Protocol)); }
        }

        public static Certification Active { get; private set; }

        /// <summary>
        /// Detects the MAC address from the local network interfaces.
        /// </summary>
        public Certification(SettingData data)
            : this(data, GetMacAddress())
        {
        }

        public Certification(SettingData data, string macAddress)
        {
            this.Protocol = data.protocol;
            this.Host = data.host;
            this.Port = data.port;
            this.version = data.version;
            this.tenant = data.tenant;
            this.account = data.id;
            this.password = data.password;
            this.mac_address = macAddress;
            this.UseAutenticationProxy = data.useAutenticationProxy;
            this.ProxyAccount = data.proxyId;
            this.ProxyPassword = data.proxyPassword;
        }

        private Uri GetAuthority(string protocol)
        {
            //Authority
            var sb = new StringBuilder();
            sb.Append(protocol.ToLower() + "://" + Host);

            if (!string.IsNullOrEmpty(Port))
            {
                if (!protocol.Equals("HTTP") || !Port.Equals("80"))
                    if (!this.Protocol.Equals("HTTPS") || !Port.Equals("443"))
                        sb.Append(":" + Port);
            }
            return new Uri(sb.ToString());
        }

        private static string GetMacAddress()
        {
            // Returns the hex string of the first interface that is up and has a non-empty
            // physical address, skipping, for example, a loopback interface; the fixed fallback is
            // used when none qualifies.
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (n.OperationalStatus == OperationalStatus.Up)
                {
                    string macAddress = n.GetPhysicalAddress().ToString();
                    if (!string.IsNullOrEmpty(macAddress))
                        return macAddress;
                }
            }
            return "DUMMYADDRESS";
        }

        public Uri GetApi(string path)
        {
            var authority = Authority;
            var api = version + "/" + tenant + "/" + path;
            return new Uri(authority, api);
        }

        public Uri GetHomeUri(bool setting = false)
        {
            var authority = new Uri(Authority, tenant);
            // Sends a sign-in check request; null is returned unless it succeeds and supplies a
            // reentry key.
            var result = this.Get();
            if (!result.success || result.data == null || string.IsNullOrEmpty(result.data.reentry_key))
                return null;

            var query = "reentry_key=" + result.data.reentry_key;
            var ub = new UriBuilder(authority.ToString());
            // The "agent" fragment is added only when setting is true.
            if(setting)
                ub.Fragment = "agent";

            ub.Query = query;
            authority = ub.Uri;

            return authority;
        }

        public JsonResponse<User> Post()
        {
            // An empty MAC address is detected again before signing in.
            if (mac_address == null || mac_address == String.Empty)
            {
                mac_address = GetMacAddress();
            }

            // Set before the request, so Active refers to this instance even if sign-in fails.
            Active = this;

            try
            {
                var api = GetApi("users/sign_in");
                
                // 認証
                // 成功の場合、認証トークンを取得
                var client = 
                    this.UseAutenticationProxy ? new WebClientEx(ProxyAccount, ProxyPassword) : new WebClientEx(null, null);
                var response = client.Post<User>(api, this);

                if (response.success)
                {
                    var user = response.data;
                    // The token from a successful sign-in is stored on the client.
                    client.AuthenticityToken = user.authenticity_token;
                }

                Success = response.success;
                return response;
            }
            catch (Exception exception)
            {
                Logging.error("ログイン_失敗 : " + exception.Message);
                return new JsonResponse<User>()
                {
                    message = exception.Message
                };
            }
        }

        public JsonResponse<User> Get()
        {
            if (string.IsNullOrEmpty(mac_address))
            {
                mac_address = GetMacAddress();
            }

            try
            {
                var api = GetApi("users/is_sign_in");
                var parameters = new NameValueCollection();
                parameters.Add("mac_address", mac_address);
                // Uses the shared client instance and sends mac_address as a parameter.
                var response = WebClientEx.Instance.Get<User>(api, parameters);

                Success = response.success;
                
                return response;
            }
            catch (Exception exception)
            {
                Logging.error("ログイン確認_失敗 : " + exception.Message);
                return new JsonResponse<User>()
                {
                    message = exception.Message
                };
            }
        }

        public JsonResponse<User> Delete()
        {
            try
            {
                var api = GetApi("users/sign_out");
                var response = WebClientEx.Instance.Delete<User>(api, null);

                // Success becomes false after a successful sign-out and true after a failed one.
                Success = !response.success;

                if (!response.success)
                    return response;

                // The cookies held for the authority are marked expired only after a successful
                // sign-out.
                var cookies = WebClientEx.Cookies.GetCookies(Authority);
                foreach (var cookie in cookies)
                {
                    ((System.Net.Cookie)(cookie)).Expired = true;
                }

                return response;
            }
            catch (Exception exception)
            {
                Logging.error("ログアウト_失敗 : " + exception.Message);
                return new JsonResponse<User>()
                {
                    message = exception.Message
                };
            }
        }

   }
}
