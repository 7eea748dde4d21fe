using selbeVio.Common.ClientTools;

namespace eSignPrinterInstaller
{
	/// <summary>
	/// The levels this installer logs at, as the int levels LogFile takes (syslog order, as LogFile.Priority).
	/// </summary>
	public static class LogLevel
	{
		public const int LOG_ERROR = (int)LogFile.Priority.Error;
		public const int LOG_INFORMATION = (int)LogFile.Priority.Information;
		public const int LOG_DEBUG = LOG_INFORMATION + 1;
	}
}
