/*
 * Managed mirrors of two Windows spooler structures, which PrintMonitor passes to the spooler
 * calls or reads back from them.
 */
using System;

namespace selbeVio.eSign.Launcher
{
    public class SpoolerStructs
    {
        // https://learn.microsoft.com/en-us/windows/desktop/printdocs/printer-defaults
        public struct PRINTER_DEFAULTS
        {
            /// <summary>
            /// PrintMonitor leaves both pointers zero and sets only DesiredAccess.
            /// </summary>
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;   
        }

        // https://learn.microsoft.com/en-us/windows/desktop/printdocs/printer-info-2
        public struct PRINTER_INFO_2
        {
            /// <summary>
            /// Field order must follow the native structure, because PtrToStructure fills the
            /// fields in sequence; string fields come back as managed strings copied from the
            /// native pointers.
            /// </summary>
            public string pServerName;
            public string pPrinterName;
            public string pShareName;
            public string pPortName;
            public string pDriverName;
            public string pComment;
            public string pLocation;
            public int pDevMode;
            public string pSepFile;
            public string pPrintProcessor;
            public string pDatatype;
            public string pParameters;
            public int pSecurityDescriptor;
            public int Attributes;
            public int Priority;
            public int DefaultPriority;
            public int StartTime;
            public int UntilTime;
            public int Status;
            /// <summary>
            /// The only field PrintMonitor reads, through QueueCount.
            /// </summary>
            public int JobsCount;
            public int AveragePPM;
        }
    }
}
