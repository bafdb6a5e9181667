/*
 * Checks that the logging helpers write through Trace, each line carrying its level and the
 * calling class#method, and that messages below the configured level are dropped.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Atd1.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void WritesLevelAndCallerOnlyWhenTheSwitchLetsItThrough()
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                WeldaLio.Logging.info("情報");
                WeldaLio.Logging.error("エラー");
                WeldaLio.Logging.debug("デバッグ");
                // Flush before reading so any buffered text reaches the StringWriter.
                listener.Flush();
            }
            finally
            {
                // Removing in finally keeps a failing call from leaving the listener attached to
                // the process-wide Trace.Listeners for other tests.
                Trace.Listeners.Remove(listener);
            }
            var text = writer.ToString();
            // App.config sets the switch to Info, so Verbose (debug) is held back.
            Assert.Contains("Info Atd1.Tests.LoggingTests#WritesLevelAndCallerOnlyWhenTheSwitchLetsItThrough - 情報", text);
            Assert.Contains("Error Atd1.Tests.LoggingTests#WritesLevelAndCallerOnlyWhenTheSwitchLetsItThrough - エラー", text);
            Assert.DoesNotContain("デバッグ", text);
        }
    }
}
