/*
 * Declares the winspool.drv calls that open a printer by name, read its information and close its
 * handle; the A entry points take ANSI strings, and SetLastError keeps the Win32 error for a false
 * return.
 */
using System;
using System.Runtime.InteropServices;
using static selbeVio.eSign.Launcher.SpoolerStructs;

namespace selbeVio.eSign.Launcher
{
    /// <summary>
    /// The print spooler functions PrintMonitor calls.
    /// </summary>
    public class SpoolerApi
    {
        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern bool OpenPrinter(string pPrinterName, ref IntPtr phPrinter, in PRINTER_DEFAULTS pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool ClosePrinter(int hPrinter);

        [DllImport("winspool.drv", EntryPoint = "GetPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern bool GetPrinter(IntPtr hPrinter, int level, IntPtr pPrinter, int cbBuf, ref int pcbNeeded);
    }
}
