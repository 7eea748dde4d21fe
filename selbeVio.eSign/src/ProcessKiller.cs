/*
 * Closes or force-kills every process with a given name and reports whether a named process, or
 * another copy of the current program, is running. Kill looks processes up through
 * FindProcessByName, which returns null rather than an empty array, and passes them to
 * KillProcess, which first asks each one to close its main window and only then kills it. Every
 * step writes entry and exit lines to Log, so the log shows the call path.
 */
using System.Diagnostics;
using System;

namespace selbeVio.eSign
{
    public class ProcessKiller
    {
        /// <summary>
        /// Returns how many processes were found and then shown to have exited, or 0 when none
        /// match the name.
        /// </summary>
        public static int Kill(string processName)
        {
            int numKilled = 0;
            Process[] processes = FindProcessByName(processName);
            // The null check stands in for a length check, because FindProcessByName turns "none
            // found" into null.
            if (processes != null)
                numKilled = KillProcess(processes);
            return numKilled;
        }

        /// <summary>
        /// Any exception raised during the lookup is logged and swallowed, so the caller gets
        /// false.
        /// </summary>
        public static bool IsProcessRunning(string processName)
        {
            Process[] processes = null;
            bool isRunning = false;

            Log.WriteEntry(2, "Enter IsProcessRunning()");
            Log.WriteEntry(3, "Process name is " + processName);
            
            try
            {
                processes = FindProcessByName(processName);
                if (processes != null && processes.Length > 0)
                    isRunning = true;
                else
                    isRunning = false;
            }
            catch (Exception e)
            {
                Log.WriteException(e, "Exception in IsProcessRunning");
            }

            Log.WriteEntry(3, string.Format("Process is running {0}", isRunning));
            Log.WriteEntry(2, "Exit IsProcessRunning()");
            return isRunning;
        }

        /// <summary>
        /// Reports true only when a process with the same process name runs from a different
        /// executable path, compared without regard to case. Copies started from the same file, the
        /// current process among them, never set the flag.
        /// </summary>
        public static bool IsAnotherProcessRunning()
        {
            Log.WriteEntry(2, "Enter IsAnotherProcessRunning()");
            var currentProcess = Process.GetCurrentProcess();
            var currentExe = currentProcess.MainModule.FileName;
            var processes = Process.GetProcessesByName(currentProcess.ProcessName);
            var anotherProcessRunning = false;
            for(var i = 0; i <= processes.Length - 1; i++)
            {
                if(string.Compare(currentExe, processes[i].MainModule.FileName, true) != 0)
                    anotherProcessRunning = true;
            }
            Log.WriteEntry(2, "Exit IsAnotherProcessRunning()");
            return anotherProcessRunning;
        }

        /// <summary>
        /// Returns null instead of an empty array when nothing matches, and callers depend on that.
        /// </summary>
        static Process[] FindProcessByName(string processName)
        {
            Process[] processToKill = null;

            Log.WriteEntry(2, "Enter FindProcessByName()");
            processToKill = Process.GetProcessesByName(processName);
            if (processToKill.Length == 0)
                processToKill = null;
            else
                Log.WriteEntry(3, string.Format("Found {0} process", processToKill.Length));
            Log.WriteEntry(2, "Exit FindProcessByName()");
            return processToKill;
        }

        /// <summary>
        /// Each process gets up to 5 seconds to exit after CloseMainWindow, then up to 5 more after
        /// Kill. It is counted only if HasExited is true by then. An exception stops the loop for
        /// the remaining processes, but the count reached so far is still returned.
        /// </summary>
        static int KillProcess(Process[] processToKill)
        {
            int numKilled = 0;

            Log.WriteEntry(2, "Enter KillProcess()");
            try
            {
                if (processToKill != null && processToKill.Length > 0)
                {
                    foreach(var process in processToKill)
                    {
                        Log.WriteEntry(3, string.Format("Ending process {0}", process.Id));
                        process.CloseMainWindow();
                        process.WaitForExit(5000);
                        if(!process.HasExited)
                        {
                            Log.WriteEntry(3, "Using Kill()");
                            process.Kill();
                            process.WaitForExit(5000);
                            if (process.HasExited)
                            {
                                numKilled++;
                                Log.WriteEntry(3, "Process responded to Kill()");
                            }
                        }
                        else
                        {
                            numKilled++;
                            Log.WriteEntry(3, "Process responded to CloseMainWindow()");
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Log.WriteException(e, "Exception in KillProcess()");
            }
            Log.WriteEntry(2, "Exit KillProcess()");
            return numKilled;
        }
    }
}
