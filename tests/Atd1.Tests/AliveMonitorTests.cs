/*
 * Tests the AliveMonitoring watchdog in two ways. AliveMonitor is run inside a separate AppDomain
 * whose entry assembly is the watchdog's exe, and the test watches the `sleep` processes it
 * starts, restarts and kills. The exe is also run as its own process under mono with a wrong
 * argument count. Host lives in the other domain and is called through a proxy. Its Trace listener
 * captures that domain's log so that messages can be counted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AliveMonitoring;
using Xunit;

namespace Atd1.Tests
{
    public class AliveMonitorTests
    {
        /// <summary>
        /// The folder of the test assembly, where the watchdog exe and the test configuration are
        /// expected.
        /// </summary>
        private static readonly string Folder = Path.GetDirectoryName(new Uri(typeof(AliveMonitor).Assembly.CodeBase).LocalPath);
        private static readonly string Exe = Path.Combine(Folder, "AliveMonitoring.exe");

        /// <summary>
        /// AliveMonitor reads the entry assembly, so it runs in a domain whose entry is the
        /// watchdog's own exe, with the test configuration (Interval 1 s).
        /// </summary>
        public class Host : MarshalByRefObject
        {
            private AliveMonitor monitor;
            private readonly StringWriter log = new StringWriter();
            /// <summary>
            /// Trace listeners are static and so belong to each AppDomain. Adding one here captures
            /// only the watchdog domain's output.
            /// </summary>
            public Host() { Trace.Listeners.Add(new TextWriterTraceListener(log)); }
            /// <summary>
            /// Splitting on the text gives one more piece than there are matches: "xAxA" split on
            /// "A" gives 3 pieces, so 2.
            /// </summary>
            public int Logged(string text) => log.ToString().Split(new[] { text }, StringSplitOptions.None).Length - 1;
            /// <summary>
            /// RunAsync is not waited on, so Start returns while monitoring goes on, and the
            /// monitor is kept for Cancel.
            /// </summary>
            public void Start(string file, string args) { monitor = new AliveMonitor(file, args); monitor.RunAsync(); }
            public void Cancel() => monitor.Cancel();
        }

        /// <summary>
        /// Ids of live processes named sleep. The test removes those that were running before it
        /// started.
        /// </summary>
        private static int[] Sleeping() =>
            Process.GetProcessesByName("sleep").Where(p => !p.HasExited).Select(p => p.Id).ToArray();

        [Fact]
        public void StartsTheProgramRestartsItAfterExitAndKillsItOnCancel()
        {
            var setup = new AppDomainSetup { ApplicationBase = Folder, ConfigurationFile = Path.Combine(Folder, "Atd1.Tests.dll.config") };
            var domain = AppDomain.CreateDomain("watchdog", null, setup);
            try
            {
                // Running the exe first makes it the domain's entry assembly, which AliveMonitor
                // reads.
                domain.ExecuteAssembly(Exe, new string[0]);
                var host = (Host)domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName);
                var before = Sleeping();
                host.Start("sleep", "1");
                var seen = new HashSet<int>();
                var until = DateTime.Now.AddSeconds(10);
                // The test polls every 50 ms for up to 10 s until two distinct process ids have
                // been seen. `sleep 1` exits after a second and, with a 1 s interval, is started
                // again under a new id.
                while (DateTime.Now < until && seen.Count < 2)
                {
                    foreach (var id in Sleeping().Except(before)) seen.Add(id);
                    Thread.Sleep(50);
                }
                Assert.True(seen.Count >= 2, "started, then started again after it exited");
                host.Cancel();

                // `sleep 30` cannot end on its own during the test, so its absence 200 ms after
                // Cancel shows that Cancel killed it.
                host.Start("sleep", "30");
                Thread.Sleep(1000);
                var started = Sleeping().Except(before).ToArray();
                Assert.NotEmpty(started);
                host.Cancel();
                Thread.Sleep(200);
                Assert.Empty(Sleeping().Intersect(started));

                // A program that cannot be started is tried again once an interval, not at once.
                host.Start("no-such-program", "");
                // With a 1 s interval, 1.5 s allows the first try and a retry or two, hence a
                // count of 1 to 3.
                Thread.Sleep(1500);
                host.Cancel();
                Assert.InRange(host.Logged("プロセス起動開始：no-such-program"), 1, 3);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void AWrongArgumentCountStartsNothing()
        {
            // Standard output is redirected so that the console text can be read. ReadToEnd runs
            // before WaitForExit, so a full pipe cannot block the child.
            var info = new ProcessStartInfo("mono", "\"" + Exe + "\" a b c")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(20000));
                // The arguments are echoed in the error, and the monitoring start message never
                // appears.
                Assert.Contains("引数エラー : a b c", output);
                Assert.DoesNotContain("プロセス監視開始", output);
            }
        }
    }
}
