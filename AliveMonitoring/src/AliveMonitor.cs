/*
 * Keeps one target program running by name: if it is missing or has stopped responding, the
 * program is closed or killed and started again. Main sets the working folder and a daily trace
 * log, then turns one or two command-line arguments into the target path and its arguments, and
 * blocks in Run. RunAsync starts a background loop that finds the target with GetProcess, checks
 * it twice for a hang, and starts it from the stored ProcessStartInfo. The loop and CancelAsync
 * share one CancellationTokenSource: cancelling ends the loop and kills any live target. Cancel
 * also waits for the loop to finish.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using Props = AliveMonitoring.Properties.Settings;
using System.IO;

namespace AliveMonitoring
{
    public class AliveMonitor
    {
        /// <summary>
        /// 実行オブジェクト
        /// </summary>
        private Task task;
        /// <summary>
        /// FileName serves as the path for starting the target and as the name prefix GetProcess
        /// searches for.
        /// </summary>
        public string FileName;
        public ProcessStartInfo info;
        public string Arguments;
        private CancellationTokenSource tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Two modes. With a file name, the target is started directly with the given arguments.
        /// With null, FileName becomes this assembly's name and the start goes through the ComSpec
        /// shell with a fixed command line. In that mode Arguments stays unset.
        /// </summary>
        public AliveMonitor(string fileName = null, string arguments = "")
        {
            var myself = System.Reflection.Assembly.GetEntryAssembly();
            var current = new FileInfo(myself.Location);
            if (fileName != null)
            {
                FileName = fileName;
                Arguments = arguments;
                info = new ProcessStartInfo {
                    FileName = fileName,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Arguments = Arguments
                };
            }
            else
            {
                var myasm = typeof(AliveMonitor).Assembly;
                FileName = myasm.GetName().Name;
                info = new ProcessStartInfo
                {
                    FileName = Environment.GetEnvironmentVariable("ComSpec"),
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Arguments = string.Format("/c start TordaTec.exe \"{0}\"", myself.GetName().Name),
                };
            }
        }
        public Task RunAsync()
        {
            // The token is also passed to Task.Run, so a source already cancelled stops the loop
            // from running at all. Wait then throws, and the caller's catch logs it.
            task = Task.Run(
                () =>
                {
                    WeldaLio.Logging.info(string.Format("プロセス監視開始 : {0}, {1}", FileName, Arguments) );
                    Process process = null;
                    // The Interval setting defaults to 5, so with no override each pass sleeps
                    // five seconds.
                    var itv = TimeSpan.FromSeconds(Props.Default.Interval);
                    while (true)
                    {
                        try
                        {
                            // Cancellation is checked only at the top of a pass. A request made
                            // during a hang check can wait several intervals before it takes
                            // effect.
                            tokenSource.Token.ThrowIfCancellationRequested();
                            // A live handle is reused, and a new search by name happens only when
                            // there is none. The handle of an exited process is released first.
                            if( process == null || process.HasExited){
                                process?.Close();
                                process = GetProcess(FileName);
                            }
                            // A null process compares as not false, so it counts as responding.
                            // The target must fail two checks one interval apart before it is
                            // closed. Refresh drops the cached answer so each check asks anew.
                            process?.Refresh();
                            if (process?.Responding == false)
                            {
                                Thread.Sleep(itv);
                                process?.Refresh();
                                if (process?.Responding == false)
                                {
                                    WeldaLio.Logging.info(string.Format("応答がないので強制終了 : {0}", FileName));
                                    // A hung target takes one interval between the two checks and
                                    // up to one more in WaitForExit. That is about ten seconds at
                                    // the default before Kill.
                                    process.CloseMainWindow();
                                    // A process that ignores the close request for one interval is
                                    // killed. Close then releases this handle. Setting process to
                                    // null makes the block below start a new instance in the same
                                    // pass.
                                    if (!process.WaitForExit((int)itv.TotalMilliseconds)) process.Kill();
                                    process.Close();
                                    process = null;
                                }
                            }
                            if (process == null)
                            {
                                WeldaLio.Logging.info(string.Format("プロセス起動開始：{0}, {1}", FileName, Arguments));
                                process = Process.Start(info);
                                // 再起動時の特殊処理(複数回再起動しようとするゴミプロセスが生成されるため起動しなおすが、最初のゴミプロセスがまだ残っているので十分待ってから接続しなおす)
                                if (info.FileName != FileName)
                                {
                                    // The shell process is given 100 ms and released. Then the
                                    // name is searched every 100 ms until a match appears, and
                                    // that match becomes the watched process.
                                    process.WaitForExit(100);
                                    process.Close();
                                    process = null;
                                    while (process == null)
                                    {
                                        process = GetProcess(FileName);
                                        Thread.Sleep(100);
                                    }
                                }

                                // This logs true when the newly started or found process is still
                                // running at this point.
                                WeldaLio.Logging.info(string.Format("プロセス起動完了：{0}", !process.HasExited));
                            }
                            // A full interval passes between passes even right after a restart.
                            Thread.Sleep(itv);
                        }
                        catch(OperationCanceledException e)
                        {
                            WeldaLio.Logging.info(e.Message);
                            // Only a process still running is killed, and it gets 10 ms to exit.
                            // Then the loop breaks and the task completes.
                            if(process?.HasExited == false){
                                process.Kill();
                                process.WaitForExit(10);
                                process = null;
                            }
                            break;
                        }
                        catch (Exception e)
                        {
                            // Other failures, such as Start or HasExited throwing, are logged and
                            // the loop goes on after the interval.
                            WeldaLio.Logging.info(e.Message);
                            Thread.Sleep(itv);
                        }
                    }
                }, tokenSource.Token
            );
            return task;
        }
        public void Run()
        {
            try
            {
                RunAsync();
                // RunAsync always assigns task, so this blocks the calling thread until the loop
                // breaks on cancellation.
                task?.Wait();
            }
            catch (Exception e)
            {
                WeldaLio.Logging.info(e.Message);
            }

        }
        public void CancelAsync()
        {
            // Repeated calls return early. The same source is kept, so after a cancel, RunAsync
            // starts a task that is already cancelled.
            if (tokenSource.IsCancellationRequested)
            {
                return;
            }
            try
            {
                tokenSource.Cancel();
            }
            catch (Exception e)
            {
                WeldaLio.Logging.info(e.Message);
            }
        }
        public void Cancel()
        {
            try
            {
                CancelAsync();
                // CancelAsync only signals. Waiting here makes Cancel return after the loop has
                // killed the target and exited.
                task?.Wait();
            }
            catch (Exception e)
            {
                WeldaLio.Logging.info(e.Message);
            }
        }

        static void Main(string[] args)
        {
            var current = new FileInfo(Assembly.GetEntryAssembly().Location);
            // Relative paths, such as the settings file, then resolve against the executable's
            // folder.
            if (current.DirectoryName != null)
            {
                System.IO.Directory.SetCurrentDirectory(current.DirectoryName);
            }

            var consoleTraceListener = new TextWriterTraceListener(Console.Out);
            // Debug output is also echoed to the console.
            Debug.Listeners.Add(consoleTraceListener);
            var defaultTraceListener = (DefaultTraceListener)Trace.Listeners["Default"];
            var today = DateTime.Today;
            var path = LocalUserAppDataPath + "\\Log";
            if (!Directory.Exists(path)){
                Directory.CreateDirectory(path);
            }
            if (defaultTraceListener != null)
            {
                // The date is read once at start, so a run that passes midnight keeps writing to
                // the first day's file.
                defaultTraceListener.LogFileName = path + "\\log_" +today.ToString("yyyyMMdd") + ".log";
            }
            var fileVersion = Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute)) as AssemblyFileVersionAttribute;
            if (fileVersion != null) WeldaLio.Logging.info(string.Format("アプリケーション開始 : version {0}", fileVersion.Version));

            foreach(var arg in args){
                WeldaLio.Logging.info(string.Format("引数 : {0}", arg));
            }
            AliveMonitor am = null;
            // With zero or more than two arguments, am stays null, Run is skipped and Main returns
            // after logging the error.
            switch(args.Length){
                case 1:
                    am = new AliveMonitor(args[0], "");
                    break;
                case 2:
                    am = new AliveMonitor(args[0], args[1]);
                    break;
                default:
                    WeldaLio.Logging.error(string.Format("引数エラー : {0}", string.Join(" ", args)));
                    break;
            }
            am?.Run();
            
        }
        /// <summary>
        /// プロセス取得
        /// </summary>
        /// <param name="target">プロセス名</param>
        /// <returns></returns>
        static Process GetProcess( string target)
        {
            WeldaLio.Logging.info(string.Format("プロセス検索：{0}", target));
            foreach ( var process in Process.GetProcesses())
            {
                // Here ProcessName is compared with ?. and == true, so a null name never matches.
                if (process.ProcessName?.StartsWith(target) == true && process.HasExited == false)
                {
                    Console.WriteLine(process.ProcessName);
                    WeldaLio.Logging.info(string.Format("プロセス検索完了 : {0}", process.ProcessName));
                    return process;
                }
            }
            WeldaLio.Logging.info(string.Format("プロセス検索完了 : {0}", "該当なし"));
            return null;
        }

        /// <summary>
        /// ユーザーアプリケーションデータパスネーム
        /// </summary>
        public static string LocalUserAppDataPath
        {
            // The path is built once from the LocalApplicationData folder, the assembly's company
            // attribute and its product attribute, then cached. The directory check still runs on
            // every get, so a folder deleted later is created again.
            get
            {
                if (string.IsNullOrEmpty(_localUserAppDataPath))
                {
                    var company = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                        typeof(AssemblyCompanyAttribute));
                    var product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                        typeof(AssemblyProductAttribute));
                    _localUserAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                                      + "\\" + company.Company + "\\" + product.Product;
                }
                // Only the existence check and the creation are done under the lock, so concurrent
                // getters don't both try to create the folder.
                lock (typeof(AliveMonitor))
                {
                    if (!System.IO.Directory.Exists(_localUserAppDataPath))
                    {
                        Directory.CreateDirectory(_localUserAppDataPath);
                    }
                }
                return _localUserAppDataPath;
            }
        }
        static private string _localUserAppDataPath = null;

    }
}
