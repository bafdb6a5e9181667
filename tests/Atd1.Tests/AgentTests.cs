using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Atd1Agent.Connections;
using Atd1Agent.Models;
using Atd1Agent.Settings;
using DetectData;
using Xunit;

namespace Atd1.Tests
{
    /// <summary>
    /// Against the server stand-in, started here on a free loopback port. One class, since the
    /// agent keeps its client and sign-in in static state.
    /// </summary>
    public class AgentTests : IDisposable
    {
        private readonly Atd1Server.Server _server;
        private readonly int _port;

        public AgentTests()
        {
            // Port 0 makes the system pick a free port, which is read back and released so the
            // server can bind it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The data file is looked up beside the test assembly, taken from its code base and
            // turned from a URI into a local path.
            var folder = Path.GetDirectoryName(new Uri(typeof(AgentTests).Assembly.CodeBase).LocalPath);
            _server = new Atd1Server.Server(_port, Path.Combine(folder, "data.json"));
            _server.Start();
        }

        public void Dispose() => _server.Stop();

        /// <summary>
        /// Host and protocol match the URI prefix checked below. Only the password varies, so the
        /// wrong-password test can reuse this helper. The second argument is passed as it stands.
        /// </summary>
        private Certification Certification(string password = "worker-pass") => new Certification(new SettingData
        {
            protocol = "HTTP",
            host = "127.0.0.1",
            port = _port.ToString(),
            tenant = "demo",
            id = "worker",
            password = password
        }, "00AA11BB22CC");

        [Fact]
        public void SignsInConfirmsCarriesTheReentryKeyAndSignsOut()
        {
            var certification = Certification();
            // Post signs in and returns the user in data, and Get then confirms the session that
            // the sign-in cookie carries.
            var signIn = certification.Post();
            Assert.True(signIn.success);
            Assert.Equal("山田 太郎", signIn.data.name);
            Assert.True(certification.Get().success);

            // Query is "?reentry_key=…", so splitting on '=' gives the key at index 1, and that
            // key must differ from the one handed out at sign-in.
            var home = certification.GetHomeUri(true);
            Assert.StartsWith("http://127.0.0.1:" + _port + "/demo?reentry_key=", home.ToString());
            Assert.EndsWith("#agent", home.ToString());
            Assert.NotEqual(signIn.data.reentry_key, home.Query.Split('=')[1]);

            // Cookies sit in the static container under the server's authority, which is how
            // sign-out can be seen to remove them.
            Assert.NotEmpty(WebClientEx.Cookies.GetCookies(certification.Authority));
            Assert.True(certification.Delete().success);
            // The session cookie is expired, not kept for the session.
            Assert.Empty(WebClientEx.Cookies.GetCookies(certification.Authority));
            // After sign-out the server answers 401, and GetHomeUri without an argument gives
            // null.
            var after = certification.Get();
            Assert.False(after.success);
            Assert.Equal(HttpStatusCode.Unauthorized, after.StatusCode);
            Assert.Null(certification.GetHomeUri());
        }

        [Fact]
        public void AWrongPasswordComesBackWithTheServersMessage()
        {
            // A failed sign-in comes back as a response object, not as an exception. It carries
            // the HTTP status, WebExceptionStatus.ProtocolError for an error reply, and the
            // server's message text.
            var response = Certification("wrong").Post();
            Assert.False(response.success);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal(WebExceptionStatus.ProtocolError, response.Status);
            Assert.Equal("アカウントまたはパスワードが違います。", response.message);
        }

        [Fact]
        public void UserSyncsTeamsAndTasksAndStartsAndStopsATask()
        {
            var user = Certification().Post().data;
            Assert.True(user.task_usable);
            // Teams come back in the server data's order.
            Assert.True(user.SyncTeamGroups(true).success);
            Assert.Equal(new[] { "開発", "営業" }, user.TeamGroups.Select(t => t.name));
            // A second sync keeps the same team objects, so a box bound to them keeps its selection.
            var teams = user.TeamGroups;
            Assert.True(user.SyncTeamGroups(true).success);
            Assert.True(teams.SequenceEqual(user.TeamGroups));
            Assert.True(user.SyncTaskMasters().success);
            // Task masters keep their group ids: two in g1 and one in g2.
            Assert.Equal(new[] { "g1", "g1", "g2" }, user.TaskMasters.Select(t => t.group_id));

            // A task of another team is refused and nothing starts.
            Task.taskTeamName = "営業";
            Task.taskName = "設計";
            user.DoTask = true;
            Assert.False(user.DoTask);

            // With a task that the team does have, setting DoTask holds, and clearing it stops the
            // task.
            Task.taskName = "商談";
            Task.TaskDetail1 = "A社";
            user.DoTask = true;
            Assert.True(user.DoTask);
            user.DoTask = false;
            Assert.False(user.DoTask);
        }

        [Fact]
        public void QueuesGiveTheRunningTermOrAFreshInit()
        {
            // An empty queue still gives a Recent entry: a new INIT movement that is not valid.
            var movements = new MovementQueue();
            Assert.Equal(ObservedStatuses.INIT, movements.Recent.Status);
            Assert.False(movements.Recent.Valid());
            var away = new Movement(ObservedStatuses.START);
            movements.Enqueue(away);
            Assert.Same(away, movements.Recent);
            // Once the queued movement is finished, Recent no longer returns it and falls back to
            // a new INIT one.
            away.Finish(DateTime.Now);
            Assert.NotSame(away, movements.Recent);
            Assert.Equal(ObservedStatuses.INIT, movements.Recent.Status);

            // Unlike movements, a queued START access does not count as recent; a HIT one does.
            var accesses = new UnauthorizedAccessQueue();
            accesses.Enqueue(new UnauthorizedAccess(ObservedStatuses.START));
            Assert.Equal(ObservedStatuses.INIT, accesses.Recent.Status);
            var hit = new UnauthorizedAccess(ObservedStatuses.HIT);
            accesses.Enqueue(hit);
            Assert.Same(hit, accesses.Recent);
        }

        [Fact]
        public void StatusChangesBecomeRecordsOnTheServer()
        {
            // StatusRecorder works for the static User.ActiveUser, which has to be set before it
            // is used.
            User.ActiveUser = Certification().Post().data;
            var recorder = new StatusRecorder();
            // Statuses fall one minute apart from 9:00 and Finish comes at 9:08. The away run
            // starts at 9:01, is not restarted by the second AWAY at 9:02, and ends at 9:03. The
            // LOST at 9:07 stays open until Finish at 9:08. Those are the two movements checked
            // below.
            var at = new DateTime(2026, 12, 14, 9, 0, 0);
            foreach (var status in new[]
            {
                RecognizeStatuses.ARRIVAL, RecognizeStatuses.AWAY, RecognizeStatuses.AWAY, RecognizeStatuses.ARRIVAL,
                RecognizeStatuses.INANOTHER, RecognizeStatuses.Peep, RecognizeStatuses.ARRIVAL, RecognizeStatuses.LOST
            })
            {
                recorder.Change(status, at);
                at = at.AddMinutes(1);
            }
            recorder.Finish(at);

            // global:: is needed because the helper method named Certification hides the type name
            // inside this class.
            var api = global::Atd1Agent.Models.Certification.Active;
            // The records are read straight from the server through the shared client, so the
            // check covers what was sent and not what the recorder holds.
            var movements = WebClientEx.Instance.Get<List<Dictionary<string, object>>>(api.GetApi("movements"), null).data;
            Assert.Equal(new[] { (int)ObservedStatuses.FINISH, (int)ObservedStatuses.FINISH }, movements.Select(m => (int)m["status"]));
            Assert.Equal(new[] { true, true }, movements.Select(m => (bool)m["finished"]));
            // Times come back as ISO strings with seven fractional digits and no offset.
            Assert.Equal(new[] { "2026-12-14T09:01:00.0000000", "2026-12-14T09:07:00.0000000" }, movements.Select(m => (string)m["started_at"]));
            Assert.Equal(new[] { "2026-12-14T09:03:00.0000000", "2026-12-14T09:08:00.0000000" }, movements.Select(m => (string)m["finished_at"]));

            var accesses = WebClientEx.Instance.Get<List<Dictionary<string, object>>>(api.GetApi("unauthorized_accesses"), null).data;
            Assert.Equal(new[] { (int)ObservedStatuses.CHECK, (int)ObservedStatuses.HIT }, accesses.Select(a => (int)a["status"]));
            Assert.All(accesses, a => Assert.True((bool)a["finished"]));
            Assert.All(accesses, a => Assert.Equal("u1", a["observer_id"]));
            // The recorder's own list holds the same _id values, in the same order, as the server.
            Assert.Equal(recorder.UnauthorizedAccesses.Select(a => a._id), accesses.Select(a => (string)a["_id"]));
        }
    }
}
