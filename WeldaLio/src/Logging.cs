/*
 * Writes one log line per call through System.Diagnostics.Trace, gated by a shared TraceSwitch.
 * Each public method checks its level on the switch, then formats the current time, the level
 * name, the caller's class#method and the message.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace WeldaLio
{
	public class Logging
    {
        /// <summary>
        /// The switch's Level decides which of the four methods produce output.
        /// </summary>
        private static readonly TraceSwitch Ts = new TraceSwitch("テレワークサポーターエージェントログレベル", "ログ出力のレベルを切り替えます.");
        /// <summary>
        /// Only the names are used, as text in each line; the member order plays no part in
        /// filtering.
        /// </summary>
        public enum LogLevel
        {
            Info,
            Error,
            Warn,
            Debug
        }
        private static string LogFormat { get;} = "{0} {1} {2} - {3}";
        private static string GetStack()
        {
            var stackTrace = new StackTrace();
            // Frame 0 is GetStack, frame 1 the logging method and frame 2 its caller; with fewer
            // frames it falls back to GetStack's own class.
            var _class = stackTrace.FrameCount > 2 ? stackTrace.GetFrame(2).GetMethod().ReflectedType?.FullName : stackTrace.GetFrame(0).GetMethod().ReflectedType?.FullName;
            var _method = stackTrace.FrameCount > 2 ? stackTrace.GetFrame(2).GetMethod().Name : stackTrace.GetFrame(0).GetMethod().Name;
            return _class + "#" + _method;
        }

        public static void info(string msg)
        {
            // True only when the switch level is Info or Verbose.
            if (Ts.TraceInfo)
            {
                Trace.WriteLine(string.Format(LogFormat, Now, LogLevel.Info, GetStack(), msg));
            }
        }
        public static void error(string msg)
        {
            if (Ts.TraceError)
            {
                Trace.WriteLine(string.Format(LogFormat, Now, LogLevel.Error, GetStack(), msg));
            }
        }
        public static void warn(string msg)
        {
            if (Ts.TraceWarning)
            {
                Trace.WriteLine(string.Format(LogFormat, Now, LogLevel.Warn, GetStack(), msg));
            }
        }
        public static void debug(string msg)
        {
            if (Ts.TraceVerbose)
            {
                Trace.WriteLine(string.Format(LogFormat, Now, LogLevel.Debug, GetStack(), msg));
            }
        }
        private static string Now
        {
            get
            {
                // Current-culture formatting means the timestamp layout follows the machine's
                // locale.
                return DateTime.Now.ToString(CultureInfo.CurrentCulture);
            }
        }
    }
}
