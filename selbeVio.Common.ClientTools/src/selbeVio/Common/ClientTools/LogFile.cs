/*
 * Appends timestamped lines to a per-day log file named by the date, in a directory that is
 * created at construction if missing. Write filters by level, opens the file on first use and
 * reopens it when the date changes. After a failure it drops messages for FailureRetryMinutes
 * before trying again. With a non-empty application id, a named global mutex serializes writers
 * sharing that id, and each line also carries process and thread ids and is flushed at once. Close
 * releases the writer, the stream and the mutex.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace selbeVio.Common.ClientTools {
	public class LogFile {
		private int m_Level = 0;
		private bool m_Flush = false;
		private DateTime m_LogDate = DateTime.MinValue;
		private bool m_LogOpened = false;
		private FileStream m_LogFile = null;
		private StreamWriter m_StreamWriter = null;
		private Mutex m_Mutex = null;
		private string m_ApplicationId = null;
		private DateTime m_LastWriteFailure = DateTime.MinValue;
		private bool m_LastWriteFailed = false;

		public LogFile(string directory, int level, bool flush) : this(string.Empty, directory, level, flush) {
		}

		public int FailureRetryMinutes { get; set; } = 60;

		public LogFile(string applicationId, string directory, int level, bool flush, bool includeMachineName = false) {
			LogDirectory = directory;
			m_Level = level;
			m_LogOpened = false;
			m_Flush = flush;
			m_ApplicationId = applicationId;
			m_Mutex = null;
			this.IncludeMachineName = includeMachineName;
			if (!Directory.Exists(LogDirectory)) {
				Directory.CreateDirectory(LogDirectory);
			}
		}

		public bool IncludeMachineName { get; set; }

		public String LogDirectory { get; }

		public static string GetDefaultDirectory() {
			return (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "selbeVio.Net"));
		}

		public void Close() {
			CloseLog();
		}

		// Syslog severities, most urgent first; a LogFile's level keeps the priorities up to it.
		public enum Priority { Emergency, Alert, Critical, Error, Warning, Notice, Information }

		public void Write(Priority priority, string msg) => Write((int)priority, msg);

		public void Write(int level, string msg) {
			// Lower numbers are more urgent, so a message passes when its level is at or below
			// m_Level; m_Level 3 keeps Emergency through Error.
			if (level <= m_Level) {
				try {
					if (m_LastWriteFailed) {
						// A failure at 10:00 with the default 60 minutes drops every message until
						// 11:00.
						if ((DateTime.Now - m_LastWriteFailure).TotalMinutes < this.FailureRetryMinutes) {
							return;
						}
					}
					if (!m_LogOpened) {
						OpenLog();
					}
					// Crossing midnight closes yesterday's file and opens one named by the new
					// date.
					if (m_LogDate != DateTime.Today) {
						CloseLog();
						OpenLog();
					}
					WriteLog(msg);
					m_LastWriteFailed = false;

				} catch {
					m_LastWriteFailure = DateTime.Now;
					m_LastWriteFailed = true;
					// Closing here means the next attempt after the retry window reopens from
					// scratch; CloseLog swallows its own errors.
					CloseLog();
				}
			}
		}

		protected void OpenLog() {
			m_LogDate = DateTime.Today;
			string Filename = Path.Combine(LogDirectory, m_LogDate.ToString("yyyyMMdd") + ".log");
			// Append mode with FileShare.ReadWrite lets other writers keep the same file open.
			m_LogFile = new FileStream(Filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			m_StreamWriter = new StreamWriter(m_LogFile);
			m_LogOpened = true;

			//Initialize Mutex for configured App ID
			if (m_ApplicationId.Length > 0) {
				m_Mutex = new Mutex(false, string.Format("Global\\{0}", m_ApplicationId));
			}
		}

		protected void CloseLog() {
			try {
				if (m_StreamWriter != null) {
					m_StreamWriter.Close();
				}
			} catch { }
			finally {
				m_StreamWriter = null;
			}
			try {
				if (m_LogFile != null) {
					m_LogFile.Close();
				}
			} catch { }
			finally {
				m_LogFile = null;
			}

			// The mutex is closed only when a log was open, since OpenLog creates it after the
			// file.
			if (m_LogOpened) {
				m_LogOpened = false;
				if (m_Mutex != null) {
					m_Mutex.Close();
				}
			}
		}

		protected void WriteLog(string msg) {
			DateTime now = DateTime.Now;
			int threadId = 0;
			StringBuilder sb = new StringBuilder();
			Process process = null;

			//Synchronize writers sharing the application id
			if (m_Mutex != null) {
				m_Mutex.WaitOne();
			}

			try {
				//Start of Line with DateTime
				sb.Append(now.ToString("yyyy-MM-dd HH:mm:ss.") + now.Millisecond.ToString().PadLeft(3, '0'));

				//Add Machine Name
				if (IncludeMachineName) {
					sb.AppendFormat(" ({0})", Environment.MachineName);
				}

				//Add Process and Thread Ids
				if (m_Mutex != null) {
					process = Process.GetCurrentProcess();
					threadId = Thread.CurrentThread.ManagedThreadId;
					// Ids are padded to five digits, so process 42 gives (00042).
					sb.AppendFormat(" ({0})({1})", process.Id.ToString().PadLeft(5, '0'), threadId.ToString().PadLeft(5, '0'));
				}

				//Rest of Line with Message
				sb.AppendFormat(": {0}", msg);

				//Write log to file
				m_StreamWriter.BaseStream.Seek(0, SeekOrigin.End);
				// The seek just before this moves past whatever other writers appended since this
				// stream last wrote.
				m_StreamWriter.WriteLine(sb.ToString());
				// With a mutex, the line is flushed while still holding it, so it reaches the file
				// before another writer takes its turn.
				if (m_Flush || m_Mutex != null) {
					m_StreamWriter.Flush();
				}
			} finally {
				//Release thread
				if (m_Mutex != null) {
					// Released in finally so a failed write does not leave other writers waiting
					// on the mutex.
					m_Mutex.ReleaseMutex();
				}
			}
		}
	}
}
