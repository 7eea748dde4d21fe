/*
 * Reads how many jobs are waiting in a named Windows print queue through the spooler API.
 * OpenPrinter opens the printer handle lazily and then reuses it. GetPrinterInfo copies the
 * PRINTER_INFO_2 data into a field on each call, and QueueCount exposes its job count. Dispose
 * closes the handle, so an instance should be disposed after polling.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using static selbeVio.eSign.Launcher.SpoolerStructs;

namespace selbeVio.eSign.Launcher
{
    public class PrintMonitor : IDisposable
    {
        /// <summary>
        /// Zero means no open handle; OpenPrinter fills it, and ClosePrinter resets it only after
        /// the spooler confirms the close.
        /// </summary>
        private IntPtr mPrinterPtr = IntPtr.Zero;
        private string mPrinterName;
        private PRINTER_INFO_2 mPrinterInfo;

        public PrintMonitor(string printerName)
        {
            Log.WriteEntry(LogType.LogDebug, "Enter PrintMonitor.New()");
            Log.WriteEntry(LogType.LogInfo, $"Printer name is {printerName}");
            mPrinterName = printerName;
            Log.WriteEntry(LogType.LogDebug, "Exit PrintMonitor.New()");
        }

        /// <summary>
        /// Opens only when a name is set and no handle is held, so repeated calls reuse the same
        /// handle. The result is true whenever a handle exists, whether it was opened now or
        /// earlier.
        /// </summary>
        public bool OpenPrinter()
        {
            bool result = default;
            PRINTER_DEFAULTS printerDefaults = default;

            Log.WriteEntry(LogType.LogDebug, "Enter PrintMonitor.OpenPrinter()");

            if (string.IsNullOrEmpty(mPrinterName) == false && mPrinterPtr == IntPtr.Zero)
            {
                printerDefaults = new PRINTER_DEFAULTS();
                printerDefaults.DesiredAccess = 8;
                Log.WriteEntry(LogType.LogInfo, "Opening printer...");
                SpoolerApi.OpenPrinter(mPrinterName, ref mPrinterPtr, printerDefaults);
            }

            if (mPrinterPtr == IntPtr.Zero)
            {
                mPrinterPtr = IntPtr.Zero;
                result = false;
            }
            else
            {
                result = true;
            }

            Log.WriteEntry(LogType.LogInfo, $"Is printer open {result.ToString()}");
            Log.WriteEntry(LogType.LogDebug, "Exit PrintMonitor.OpenPrinter()");
            return result;
        }

        public void ClosePrinter()
        {
            Log.WriteEntry(LogType.LogDebug, "Enter PrintMonitor.ClosePrinter()");

            if (mPrinterPtr != IntPtr.Zero)
            {
                if (SpoolerApi.ClosePrinter(mPrinterPtr.ToInt32()))
                {
                    mPrinterPtr = IntPtr.Zero;
                    Log.WriteEntry(LogType.LogInfo, "Printer closed");
                }
                else
                {
                    Log.WriteEntry(LogType.LogInfo, "Printer close failed");
                }
            }
            else
            {
                Log.WriteEntry(LogType.LogInfo, "Printer is already closed");
            }

            Log.WriteEntry(LogType.LogDebug, "Exit PrintMonitor.ClosePrinter()");
        }

        /// <summary>
        /// Uses the two-call pattern. The first GetPrinter call, with a null buffer and size zero,
        /// reports the needed size. Only when its last DLL error is 122 is a buffer of that size
        /// allocated for the second call. The structure is copied into mPrinterInfo before the
        /// unmanaged buffer is freed, and the buffer is freed whether or not the second call
        /// succeeds.
        /// </summary>
        public unsafe bool GetPrinterInfo()
        {
            bool result = default;
            long call = default;
            int bytesNeeded = default;
            IntPtr printerInfoPtr = default;

            Log.WriteEntry(LogType.LogDebug, "Enter PrintMonitor.GetPrinterInfo()");

            if (OpenPrinter())
            {
                call = Convert.ToInt64(SpoolerApi.GetPrinter(mPrinterPtr, 2, new IntPtr((void*)0), 0, ref bytesNeeded));
                Log.WriteEntry(LogType.LogInfo, $"First call to GetPrinter returned {call.ToString()}");

                if (Information.Err().LastDllError == 122)
                {
                    printerInfoPtr = Marshal.AllocHGlobal(bytesNeeded);
                    Log.WriteEntry(LogType.LogInfo, $"Bytes needed {bytesNeeded}");
                    call = Convert.ToInt64(SpoolerApi.GetPrinter(mPrinterPtr, 2, printerInfoPtr, bytesNeeded, ref bytesNeeded));
                    Log.WriteEntry(LogType.LogInfo, $"Second call to GetPrinter returned {call.ToString()}");

                    if (call != 0)
                    {
                        mPrinterInfo = (PRINTER_INFO_2)Marshal.PtrToStructure(printerInfoPtr, typeof(PRINTER_INFO_2));
                        result = true;
                    }

                    Marshal.FreeHGlobal(printerInfoPtr);
                }
            }

            Log.WriteEntry(LogType.LogInfo, $"Got printer info {result.ToString()}");
            Log.WriteEntry(LogType.LogDebug, "Exit PrintMonitor.GetPrinterInfo()");
            return result;
        }

        /// <summary>
        /// Returns -1 when the printer can't be opened or queried, otherwise the current job count;
        /// each read queries the spooler again.
        /// </summary>
        public int QueueCount
        {
            get
            {
                if (GetPrinterInfo())
                    return mPrinterInfo.JobsCount;
                else
                    return -1;
            }
        }

        #region " IDisposable Support "
        private bool disposedValue;

        /// <summary>
        /// The handle is closed only on the disposing path, so releasing it depends on Dispose
        /// being called.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    ClosePrinter();
                }
            }

            disposedValue = true;
        }

        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
