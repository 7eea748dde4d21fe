/*
 * Keeps one static log file for the launcher and sends every write through it. Initialize assigns
 * the logger, prunes old logs and moves logs from a Logs folder beside the executable into the
 * shared directory, so it must run before WriteEntry, WriteException or Close, which all use that
 * logger.
 */
using System;
using System.Reflection;
using System.Text;
using selbeVio.Common.ClientTools;

namespace selbeVio.eSign.Launcher
{
    public class Log
    {
        /// <summary>
        /// Null until Initialize assigns it.
        /// </summary>
        private static LogFile mLogger;

        public static void Initialize()
        {
            mLogger = new LogFile("22", System.IO.Path.Combine(LogFile.GetDefaultDirectory(), @"selbeVio.eSign\Launcher Logs"), 3, true, false);
            // Removes old .log files using the age limit of 120 passed here.
            FileJanitor.CleanUpFiles(mLogger.LogDirectory, "log", 120, true);

            try
            {
                // Older builds wrote logs beside the executable; those files are cleaned and moved
                // into the shared log directory.
                string logPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Logs");

                if (System.IO.Directory.Exists(logPath))
                {
                    FileJanitor.CleanUpFiles(logPath, "log", 120, true);
                    FileJanitor.MoveLogFiles(logPath, mLogger.LogDirectory);
                }
            }
            catch (Exception ex)
            {
                // Any failure while finding, pruning or moving the old logs is logged at LogInfo
                // and then swallowed, so startup goes on.
                mLogger.Write(LogType.LogInfo, $"Exception moving old log files: {ex.Message}");
            }
        }

        public static void Close()
        {
            mLogger.Close();
        }

        public static void WriteEntry(int logLevel, string logMessage)
        {
            // The level is passed to LogFile unchanged.
            mLogger.Write(logLevel, logMessage);
        }

        public static void WriteException(Exception ex, string logMessage)
        {
            // The entry has a header line, an "Additional Information" line, then "Exception:"
            // with the full exception text on the lines after it.
            var exceptionMessage = new StringBuilder();

            exceptionMessage.Append("Application Exception");
            exceptionMessage.Append(Environment.NewLine);
            exceptionMessage.Append("Additional Information: ");
            exceptionMessage.Append(logMessage);
            exceptionMessage.Append(Environment.NewLine);
            exceptionMessage.Append("Exception: ");
            exceptionMessage.Append(Environment.NewLine);
            exceptionMessage.Append(ex.ToString());
            // Exception entries are written at LogAlways, level 1.
            mLogger.Write(LogType.LogAlways, exceptionMessage.ToString());
        }
    }
}
