using selbeVio.Common.ClientTools;

namespace selbeVio.Common.VirtualPrinterFramework
{
	/// <summary>
	/// The framework's logger; the installers hand it their own LogFile.
	/// </summary>
	public static class Log
	{
		public static LogFile Logger { get; set; }
	}
}
