/*
 * Writes timestamped lines to a daily GUI log file, but only while LogGui is true. Each public
 * call goes through the private overload, which takes the method name two stack frames up and
 * writes "time type method: message", flushing after every line. The writer lives in a nested
 * class whose field initializer creates the directory and file on first use, so LogDirectory must
 * be set before the first enabled write. Any exception while logging is swallowed.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.IO;

#endregion Using Directives

namespace FunctionCore
{
    public static class LogClass
    {
        #region Public Fields

        public static bool LogGui;

        /// <summary>
        /// Read only once, when TraceLog is first used; later changes do not move an already open
        /// log file.
        /// </summary>
        public static string LogDirectory;

        #endregion Public Fields

        #region Public Methods

        public static void WriteToLog(string message)
        {
            WriteToLog(LogEventType.Aud, message);
        }

        #endregion Public Methods

        #region Private Methods

        private static void WriteToLog(LogEventType eventType, string message)
        {
            try
            {
                if (!LogGui)
                {
                    return;
                }
                StackTrace stackTrace = new StackTrace();
                string methodName = string.Empty;
                if (stackTrace.FrameCount > 2)
                {
                    // Frame 0 is this overload and frame 1 is the public WriteToLog, so frame 2 is
                    // the caller. For a call through AgentFunctions.WriteToLog, that caller is the
                    // wrapper itself.
                    methodName = stackTrace.GetFrame(2).GetMethod().Name;
                }
                string entry = string.Format("{0} {1} {2}: {3}", DateTime.Now, eventType, methodName, message);
                TraceLog.TextWriter.WriteLine(entry);
                TraceLog.TextWriter.Flush();
            }
            catch
            {
            }
        }

        #endregion Private Methods

        #region Private Enums

        private enum LogEventType
        {
            Aud = 0,
            Warn,
            Err,
            Crit
        }

        #endregion Private Enums

        #region Private Classes

        private static class TraceLog
        {
            /// <summary>
            /// An explicit static constructor makes the runtime initialise TraceLog on first use
            /// only, so nothing touches the log file while LogGui is off.
            /// </summary>
            static TraceLog()
            {
            }

            #region Private Methods

            private static TextWriterTraceListener InitTextWriter(string product)
            {
                var filePath = LogDirectory;
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                // The file name is the product name, "_GUI_", today's date in year-month-day form,
                // and ".log".
                string logFile = product + string.Format("_GUI_{0}.log", DateTime.Today.ToString("yyyy-MM-dd"));

                TextWriter = new TextWriterTraceListener(Path.Combine(filePath, logFile));
                // Adding the listener to Trace.Listeners also sends other Trace output in the
                // process to this file.
                Trace.Listeners.Add(TextWriter);

                return TextWriter;
            }

            #endregion Private Methods

            #region Internal Fields

            internal static TextWriterTraceListener TextWriter = InitTextWriter("ALRITRA SafeErase");

            #endregion Internal Fields
        }

        #endregion Private Classes
    }
}
