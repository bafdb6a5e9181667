/*
 * Sets up file logging for the WPF application before startup completes, and logs start and exit.
 * OnStartup creates a Log folder under the user's local app data if needed, points the default
 * trace listener at a file named for the start day, and then logs the assembly file version.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using Atd1Agent.Settings;
using WeldaLio;

namespace Atd1Agent
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // ログはユーザーアプリケーションデータの Log フォルダに日付ごとに出す
            var path = AccountSetting.LocalUserAppDataPath + "\\Log";
            // The listener writes into this folder, so the folder is created first when it is
            // absent.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // The lookup returns null when no listener named Default is registered; in that case
            // no log file is set.
            var defaultTraceListener = (DefaultTraceListener)Trace.Listeners["Default"];
            if (defaultTraceListener != null)
            {
                // The name uses the start day in yyyyMMdd form. It is set only here, so a session
                // that runs past midnight keeps writing to the same file.
                defaultTraceListener.LogFileName = path + "\\log_" + DateTime.Today.ToString("yyyyMMdd") + ".log";
            }
            // fileVersion is null when the assembly has no AssemblyFileVersion attribute, and the
            // ?. then leaves the version blank in the log line.
            var fileVersion = Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute)) as AssemblyFileVersionAttribute;
            Logging.info(string.Format("アプリケーション開始 : version {0}", fileVersion?.Version));
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Logging.info("アプリケーション終了");
            base.OnExit(e);
        }
    }
}
