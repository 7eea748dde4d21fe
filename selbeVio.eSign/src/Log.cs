using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using selbeVio.Common.ClientTools;
using selbeVio.Common.Utilities;

namespace selbeVio.eSign
{
    public class Log
   {
      // The level names the files use, as the int levels WriteEntry and LogFile.Write take:
      // 1 errors and warnings, 2 method entry and exit, 3 details.
      public static class Severity { public const int Warn = 1, Information = 2, Debug = 3; }
      public static class SeverityType { public const int Critical = 1, Debug = 2, Information = 3; }
      public static class LogLevel { public const int Trace = 2, Detail = 3; }

      public static event DiagnosticsSentEventHandler DiagnosticsSent;
      public delegate void DiagnosticsSentEventHandler(object sender, ClientDiagnostics.SendDiagnosticsCompleteEventArgs e);

      /// <summary>
      /// Gets access to the LogFile
      /// </summary>
      public static LogFile Logger { get; private set; }

      public static void Initialize()
      {
         // Setup the log file properties
         string path = Path.Combine(LogFile.GetDefaultDirectory(), @"selbeVio.eSign\Logs");
         // Log directory under the default log root, shared by every user of the machine.
         Logger = new LogFile("22", path, 3, true, false);

         // Clean up old log files
         FileJanitor.CleanUpFiles(Logger.LogDirectory, "log", 120, true);

         // Move log files from the old common location to the new common/roaming path
         try
         {
            string oldLogFilesDirectory = Path.Combine(EsignEnvironment.CommonAppDataPath, @"eSign\Logs");
            if (Directory.Exists(oldLogFilesDirectory))
            {
               // Old logs are pruned before the move so expired files are not carried to the new
               // folder.
               FileJanitor.CleanUpFiles(oldLogFilesDirectory, "log", 120, true);

               FileJanitor.MoveLogFiles(oldLogFilesDirectory, Logger.LogDirectory);
            }
         }
         catch (Exception ex)
         {
            // A failed move is only logged, so startup goes on with the new log folder.
            Logger.Write(3, $"Exception moving old log files: {ex.Message}");
         }
      }

      /// <summary>
      /// async void: exceptions are not returned to the caller, and the result arrives only through
      /// DiagnosticsSent. Logger must be initialized first.
      /// </summary>
      public static async void SendDiagnostics()
      {
         var Diagnostics = new ClientDiagnostics(Logger);
         var logMetricsDirs = new System.Collections.Generic.Dictionary<string, string>
         {
            { nameof(ClientType.PackageUploader), EsignEnvironment.PackageManager.Logger.LogDirectory }
         };
         ClientDiagnostics.SendDiagnosticsCompleteEventArgs e = await Diagnostics.SendDiagnosticsAsync(22, Properties.Settings.Default.ClientID, EsignEnvironment.ClientConnection.Client, logMetricsDirs);
         DiagnosticsSent?.Invoke(Diagnostics, e);
      }

      public static void Close()
      {
         Logger.Close();
      }

      /// <summary>
      /// Main Log File logging method
      /// This method will filter out higher logging levels
      /// Levels larger than 4 are reserved for QA or Dev purposes so that we can log something at a level > 4
      /// but only when QA or Dev is set to a value other than None
      /// </summary>
      /// <param name="logLevel">The logging level - Values 1-4 except in the one case mentioned above</param>
      /// <param name="logMessage">String representing the message that is being logged</param>
      public static void WriteEntry(int logLevel, string logMessage)
      {
         // Level 99 is written at level 3 only when a QA level is set. Every other level of 4 or
         // more is dropped.
         const int qaLoggingLevel = 99;

         if (logLevel == qaLoggingLevel && EsignEnvironment.QALevel != ClientQALevel.None)
         {
            Logger.Write(3, logMessage);
         }
         else if (logLevel < 4)
         {
            Logger.Write(logLevel, logMessage);
         }
      }
      /// <summary>
      /// Will use an enum for the log metric type so we can filter logs later
      /// Uses default enum value 0 for PUTLOG
      /// </summary>
      public static void WriteEntryForMetrics(LogMetricType metricType, int logLevel, string logMessage)
      {
         // Prefixes the PUTLOG marker and the metric type so metric lines can be filtered out of
         // the log.
         string combinedMessageAndMetricType = LogMetricType.PUTLOG.GetDescription() + metricType.GetDescription() + logMessage;
         WriteEntry(logLevel, combinedMessageAndMetricType);
      }

      /// <summary>
      /// Writes an exception entry to the LogFile
      /// </summary>
      /// <param name="ex"></param>
      /// <param name="logMessage"></param>
      public static void WriteException(Exception ex, string logMessage)
      {
         // Returns quietly before Initialize so early exceptions do not throw a second time.
         if (Logger == null)
            return;

         StringBuilder message = new StringBuilder("Application Exception");

         if (!string.IsNullOrEmpty(logMessage))
         {
            message.Append(Environment.NewLine);
            message.Append("Additional Information: ");
            message.Append(logMessage);
         }

         if (ex != null)
         {
            message.Append(Environment.NewLine);
            message.Append("Exception: ");
            message.Append(Environment.NewLine);
            message.Append(ex.ToString());
         }

         Logger.Write(1, message.ToString());
      }
   }

   public static class LogLevel { public const int Verbose = 2, Additional = 3, Max = 3; }
   public static class LogLevels { public const int logFULLDEBUG = 2, logDEBUG = 3; }
   public static class ClientQALevel { public const EsignEnvironment.QAMode None = EsignEnvironment.QAMode.Disabled; }
   public enum ClientType { PackageUploader }

   public static class ProcessorType
   {
      public static bool Is64BitOperatingSystem() => Environment.Is64BitOperatingSystem;
   }
}
