/*
 * Collects .log files from the logger's directory and from any directories the caller adds, sends
 * them to the server as one zip through ClientLicensing, and times the upload. Each log is first
 * copied to a name prefixed with its directory key, and only the copies are sent and then deleted,
 * so the originals stay in place. The collect, send and delete steps run together on a thread-pool
 * task. Afterwards the elapsed time is logged in milliseconds or in whole seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace selbeVio.Common.ClientTools
{
    public class ClientDiagnostics
    {
        LogFile _log;

        public ClientDiagnostics(LogFile logFile)
        {
            _log = logFile;
        }

        /// <summary>
        /// The caller's dictionary is copied, so it is never changed. The logger's own directory
        /// goes in under the empty key, so a caller entry whose key is "" makes Add throw
        /// ArgumentException.
        /// </summary>
        public async Task<SendDiagnosticsCompleteEventArgs> SendDiagnosticsAsync(int applicationId, int clientId, HttpClient client, Dictionary<string, string> additionalLogDirectories = null)
        {
            _log.Write(2, "Enter ClientDiagnostics.SendDiagnosticsAsync()");

            Dictionary<string, string> LogDirectories = new Dictionary<string, string>();
            if (additionalLogDirectories == null)
            {
                LogDirectories = new Dictionary<string, string>();
            }
            else
            {
                LogDirectories = new Dictionary<string, string>(additionalLogDirectories);
            }
            LogDirectories.Add("", _log.LogDirectory);

            SendDiagnosticsCompleteEventArgs Result = await Task.Run(async () =>
            {
                SendDiagnosticsCompleteEventArgs eventArgs = new SendDiagnosticsCompleteEventArgs();

                StringCollection LogFiles = this.GetLogFiles(LogDirectories);
                Stopwatch Timer = new Stopwatch();

                Timer.Start();

                ClientLicensing Licensing = new ClientLicensing(_log);
                eventArgs.BytesSent = await Licensing.SendDiagnosticsAsync(applicationId, clientId, LogFiles, client);

                Timer.Stop();
                eventArgs.ElapsedTime = Timer.Elapsed;

                // Copies are deleted even when the upload failed or sent nothing (BytesSent 0). A
                // failed delete is logged and skipped.
                foreach (string LogFile in LogFiles)
                {
                    try
                    {
                        System.IO.File.Delete(LogFile);
                    }
                    catch (Exception exc)
                    {
                        _log.Write(1, "Error deleting log file: " + exc.Message);
                    }
                }

                return eventArgs;
            });

            // Below one second the Milliseconds component is the full count. Above it the seconds
            // are truncated, so 1.9 s logs "1 seconds".
            if (Result.ElapsedTime.TotalMilliseconds < 1000)
            {
                _log.Write(3, $"Call completed in {Result.ElapsedTime.Milliseconds} milliseconds");
            }
            else
            {
                _log.Write(3, $"Call completed in {(int)Result.ElapsedTime.TotalSeconds} seconds");
            }
            _log.Write(2, "Exit ClientDiagnostics.SendDiagnostics()");
            return Result;
        }

        /// <summary>
        /// Files whose names start with their directory's key plus "_" are skipped so earlier copies
        /// are not copied again.
        /// </summary>
        private StringCollection GetLogFiles(Dictionary<string, string> logDirectores)
        {
            _log.Write(2, "Enter GetLogFiles()");
            StringCollection LogFiles = new StringCollection();

            foreach (KeyValuePair<string, string> LogDirectory in logDirectores)
            {
                DirectoryInfo LogDir = new DirectoryInfo(LogDirectory.Value);

                if (LogDir.Exists)
                {
                    FileInfo[] DiagnosticFiles = LogDir.GetFiles("*.log");

                    foreach (FileInfo LogFile in DiagnosticFiles)
                    {
                        // Under the empty key the prefix is just "_", so app.log is copied to
                        // _app.log and any file already starting with "_" counts as a copy.
                        string NameIncludesDir = LogDirectory.Key + "_";
                        if (LogFile.Name.StartsWith(NameIncludesDir)) continue;

                        string NewFileName = Path.Combine(LogFile.DirectoryName, LogDirectory.Key + "_" + LogFile.Name);
                        // An existing copy is reused and not overwritten, so a copy left by an
                        // earlier run that was not deleted is sent with its old content.
                        if (!File.Exists(NewFileName))
                        {
                            File.Copy(LogFile.FullName, NewFileName);
                        }
                        LogFiles.Add(NewFileName);
                    }
                }
            }

            _log.Write(3, $"{LogFiles.Count} files added");
            _log.Write(2, "Exit GetLogFiles()");

            return LogFiles;
        }

        public delegate void DiagnosticsSentEventHandler(object sender, SendDiagnosticsCompleteEventArgs e);

        /// <summary>
        /// BytesSent is the size of the zip the server accepted, or 0. ElapsedTime covers building
        /// and sending the zip.
        /// </summary>
        public class SendDiagnosticsCompleteEventArgs : EventArgs
        {
            public long BytesSent;
            public TimeSpan ElapsedTime;
        }
    }
}
