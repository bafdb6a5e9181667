// Stand-in for the agent's server (not served): signs in against the accounts of data.json with a
// session cookie and an authenticity token that changing requests must carry, answers is_sign_in
// with a new reentry_key, signs out, lists team groups and task masters, starts and finishes tasks,
// and stores movements and unauthorized accesses, answering each with its id. Everything is kept
// in memory. Start: mono Atd1Server.exe <port> [data file]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Atd1Server
{
    public class Server
    {
        private const string Cookie = "_atd1_session";

        private class Session
        {
            public Dictionary<string, object> Account;
            public string Token;
            public string MacAddress;
            public Dictionary<string, object> Task;
        }

        private readonly JavaScriptSerializer _json = new JavaScriptSerializer();
        private readonly Dictionary<string, object> _data;
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, List<Dictionary<string, object>>> _records = new Dictionary<string, List<Dictionary<string, object>>>
        {
            { "tasks", new List<Dictionary<string, object>>() },
            { "movements", new List<Dictionary<string, object>>() },
            { "unauthorized_accesses", new List<Dictionary<string, object>>() },
        };
        private readonly HttpListener _listener = new HttpListener();
        private int _nextId;

        public Server(int port, string dataFile)
        {
            _data = _json.Deserialize<Dictionary<string, object>>(File.ReadAllText(dataFile));
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public static void Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Atd1Server.exe <port> [data file]");
                Environment.Exit(2);
                return;
            }
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            var server = new Server(port, dataFile);
            server.Start();
            Console.WriteLine("listening on http://127.0.0.1:{0}/", port);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new System.Threading.Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        break;
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    lock (_sessions) Handle(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private IEnumerable<Dictionary<string, object>> List(string name) =>
            ((System.Collections.ArrayList) _data[name]).Cast<Dictionary<string, object>>();

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            int status;
            object body;
            try
            {
                (status, body) = Route(request, response);
            }
            catch (Exception e)
            {
                (status, body) = (500, Error(e.Message));
            }
            Console.WriteLine("{0} {1} => {2}", request.HttpMethod, request.Url.PathAndQuery, status);
            var bytes = Encoding.UTF8.GetBytes(_json.Serialize(body));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static object Ok(object data) => new Dictionary<string, object> { { "success", true }, { "data", data } };

        private static object Error(string message) => new Dictionary<string, object> { { "success", false }, { "message", message } };

        private Dictionary<string, object> UserOf(Session session, bool reentry)
        {
            var user = session.Account.Where(p => p.Key != "password").ToDictionary(p => p.Key, p => p.Value);
            user["authenticity_token"] = session.Token;
            if (reentry) user["reentry_key"] = Guid.NewGuid().ToString("N");
            return user;
        }

        private (int, object) Route(HttpListenerRequest request, HttpListenerResponse response)
        {
            // /api/v1/{tenant}/{path}
            var segments = request.Url.AbsolutePath.Trim('/').Split('/');
            if (segments.Length < 4 || segments[0] != "api" || segments[1] != "v1" || segments[2] != (string) _data["tenant"])
                return (404, Error("テナントが見つかりません。"));
            var path = string.Join("/", segments.Skip(3));
            var method = request.HttpMethod;
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
            var input = string.IsNullOrEmpty(text) ? new Dictionary<string, object>() : _json.Deserialize<Dictionary<string, object>>(text);

            if (method == "POST" && path == "users/sign_in")
            {
                var account = List("accounts").FirstOrDefault(a => (string) a["account"] == input["account"] as string && (string) a["password"] == input["password"] as string);
                if (account == null) return (401, Error("アカウントまたはパスワードが違います。"));
                var id = Guid.NewGuid().ToString("N");
                var session = new Session { Account = account, Token = Convert.ToBase64String(Guid.NewGuid().ToByteArray()), MacAddress = input["mac_address"] as string };
                _sessions[id] = session;
                response.AppendCookie(new Cookie(Cookie, id, "/"));
                return (200, Ok(UserOf(session, true)));
            }

            var cookie = request.Cookies[Cookie];
            if (cookie == null || !_sessions.TryGetValue(cookie.Value, out var current))
                return (401, Error("サインインしていません。"));
            if (method != "GET" && request.Headers["X-CSRF-Token"] != current.Token)
                return (422, Error("認証トークンが正しくありません。"));

            switch (method + " " + path)
            {
                case "GET users/is_sign_in":
                    if (request.QueryString["mac_address"] != current.MacAddress)
                        return (401, Error("サインインした端末ではありません。"));
                    return (200, Ok(UserOf(current, true)));
                case "DELETE users/sign_out":
                    _sessions.Remove(cookie.Value);
                    return (200, Ok(null));
                case "GET team_groups":
                    return (200, Ok(List("team_groups").ToList()));
                case "GET task_masters":
                    return (200, Ok(List("task_masters").ToList()));
                case "POST tasks/start":
                    if (current.Task != null) return (409, Error("作業中です。"));
                    var team = List("team_groups").FirstOrDefault(g => (string) g["name"] == input["team_name"] as string);
                    if (team == null || !List("task_masters").Any(t => (string) t["name"] == input["task_name"] as string && (string) t["group_id"] == (string) team["_id"]))
                        return (422, Error("チームまたはタスクがありません。"));
                    current.Task = Store("tasks", current, input);
                    current.Task["started_at"] = DateTime.Now.ToString("o");
                    return (200, Ok(current.Task));
                case "POST tasks/finish":
                    if (current.Task == null) return (409, Error("作業していません。"));
                    var finished = current.Task;
                    finished["finished_at"] = DateTime.Now.ToString("o");
                    current.Task = null;
                    return (200, Ok(finished));
            }

            // movements, unauthorized_accesses: GET (list), POST (create), PUT /{id} (update)
            if (segments.Length >= 4 && (segments[3] == "movements" || segments[3] == "unauthorized_accesses"))
            {
                var records = _records[segments[3]];
                var user = (string) current.Account["_id"];
                if (method == "GET" && segments.Length == 4)
                    return (200, Ok(records.Where(r => (string) r["user_id"] == user).ToList()));
                if (method == "POST" && segments.Length == 4)
                    return (200, Ok(Store(segments[3], current, input)));
                if (method == "PUT" && segments.Length == 5)
                {
                    var record = records.FirstOrDefault(r => (string) r["_id"] == segments[4] && (string) r["user_id"] == user);
                    if (record == null) return (404, Error("記録がありません。"));
                    foreach (var field in input.Where(f => f.Key != "_id" && f.Key != "user_id")) record[field.Key] = field.Value;
                    return (200, Ok(record));
                }
            }
            return (404, Error("見つかりません。"));
        }

        private Dictionary<string, object> Store(string name, Session session, Dictionary<string, object> input)
        {
            var record = new Dictionary<string, object>(input)
            {
                ["_id"] = (++_nextId).ToString(),
                ["user_id"] = session.Account["_id"]
            };
            _records[name].Add(record);
            return record;
        }
    }
}
