/*
 * Entry point of a single-instance launcher that takes one query-string argument and either edits
 * the start application list or starts an application. Main claims a named mutex; only the first
 * holder initializes logging, makes sure the configuration file exists and runs RunFirstInstance,
 * while others exit with ExitSecondInstance. In launch mode it first waits for the file named by
 * Open to stop changing and swaps in a renamed copy. It then rebuilds the arguments as a query
 * string and starts the chosen program, and the ExitCode value becomes the process exit code.
 */
using selbeVio.Common.ClientTools;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using Microsoft.VisualBasic;

namespace selbeVio.eSign.Launcher
{
    internal sealed class Program
    {
        /// <summary>
        /// Argument key that, when present, names the program to start and takes precedence over
        /// the configured list.
        /// </summary>
        private const string mStartapplicationArgumentName = "StartApplication";

        /// <summary>
        /// Values are returned from Main as the process exit code. None (-1) comes back when the
        /// launcher gets no arguments, because RunFirstInstance then leaves its result unchanged.
        /// </summary>
        internal enum ExitCode
        {
            None = -1,
            ExitNoError = 0,
            ExitUnableToStartApp = 1,
            ExitSecondInstance = 2,
            ExitUnableToSaveConfig = 3
        }

        /// <summary>
        /// Both values are read from application settings on each access; WaitForPrinter(string)
        /// copies them into locals once.
        /// </summary>
        private static int MaxWaitSeconds => Properties.Settings.Default.MaxWaitSeconds;
        private static int CheckPrinterSeconds => Properties.Settings.Default.CheckPrinterSeconds;

        [MTAThread]
        public static int Main(string[] args)
        {
            var isFirstInstance = false;
            var retval = ExitCode.ExitNoError;

            // The mutex is requested as initially owned, and ownership is granted only when this
            // call created it, which is what isFirstInstance reports.
            using (var instanceCheckMutex = new Mutex(true, "a165e49f-5779-48c7-a75e-ccb52622660d", out isFirstInstance))
            {
                if (isFirstInstance == true)
                {
                    Log.Initialize();
                    Log.WriteEntry(LogType.LogAlways, Environment.NewLine);
                    Log.WriteEntry(LogType.LogAlways, $"Starting: selbeVio.eSign.Launcher; version: {Assembly.GetExecutingAssembly().GetName().Version.ToString()}");
                    ConfigReader.CopyAppConfigFile();
                    retval = RunFirstInstance(args);
                    // Released on the thread that acquired it and only after all work is done, so
                    // a second launch during that time is turned away.
                    instanceCheckMutex.ReleaseMutex();
                }
                else
                {
                    Log.Initialize();
                    Log.WriteEntry(LogType.LogAlways, "An application instance is already running");
                    retval = ExitCode.ExitSecondInstance;
                }
            }

            return (int)retval;
        }

        private static ExitCode RunFirstInstance(string[] args)
        {
            ExitCode retval = ExitCode.None;

            Log.WriteEntry(LogType.LogDebug, "Enter RunFirstInstance()");

            if (args.Length > 0)
            {
                // Only the first argument is parsed, and ParseQueryString URL-decodes values, so
                // Open=C%3a%5cout.pdf yields the path C:\out.pdf.
                var startupArgs = HttpUtility.ParseQueryString(args[0]);

                foreach (var key in startupArgs.AllKeys)
                {
                    var values = startupArgs.GetValues(key);

                    for (int i = 0, loopTo = values.Length - 1; i <= loopTo; i++)
                        Log.WriteEntry(LogType.LogInfo, $"startup key={key}, value={values[i]}");
                }

                if (startupArgs.AllKeys.Contains("AddStartApp"))
                {
                    // AddStartApp takes priority over RemoveStartApp; a missing StartAppArgs or
                    // StartAppName arrives as null.
                    retval = ConfigReader.AddStartAppToConfig(startupArgs["AddStartApp"], startupArgs["StartAppArgs"], startupArgs["StartAppName"]);
                }
                else if (startupArgs.AllKeys.Contains("RemoveStartApp"))
                {
                    retval = ConfigReader.RemoveStartAppFromConfig(startupArgs["RemoveStartApp"]);
                }
                else
                {
                    try
                    {
                        string outputFilePath = startupArgs["Open"];

                        // Runs up to 99 rounds, and each round waits for the file to settle before
                        // trying to rename it. Only a non-empty new path stops the loop and
                        // replaces Open; if every round fails, Open keeps the original path.
                        for (int i = 1; i < 100; i++)
                        {
                            Log.WriteEntry(LogType.LogInfo, $"Waiting for printer iteration {i}");

                            if (WaitForPrinter(outputFilePath))
                            {
                                string tempPath = SharedTools.RenameFile(outputFilePath);

                                if (!string.IsNullOrEmpty(tempPath))
                                {
                                    startupArgs["Open"] = tempPath;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A missing Open key makes FileInfo throw inside WaitForPrinter; the
                        // exception is logged here and launching still goes ahead.
                        Log.WriteException(ex, "Exception waiting for printer in RunFirstInstance()");
                    }

                    try
                    {
                        LaunchStartApp(startupArgs, args);
                        retval = ExitCode.ExitNoError;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException(ex, "Exception launching start application in RunFirstInstance()");
                        retval = ExitCode.ExitUnableToStartApp;
                    }
                }
            }

            Log.WriteEntry(LogType.LogInfo, "Return code is " + retval);
            Log.WriteEntry(LogType.LogDebug, "Exit RunFirstInstance()");
            return retval;
        }

        /// <summary>
        /// Rebuilds the parsed arguments, including any replaced Open value, into a query string
        /// such as ?Open=C%3a%5cout.pdf&amp;x=1, encoding values but not keys. The program comes
        /// from the StartApplication key, then the configuration list, then the StartApplication
        /// setting, then the eSign start menu path. Each source is consulted only while no program
        /// has been found. When the configuration supplies the program, its args are merged into
        /// the string as well.
        /// </summary>
        private static void LaunchStartApp(NameValueCollection startupArgs, string[] args)
        {
            bool modifiedStartUpArgs = false;
            var startInfoArgs = new StringBuilder("?");

            Log.WriteEntry(LogType.LogDebug, "Enter LaunchStartApp()");

            foreach (var key in startupArgs.AllKeys)
            {
                var values = startupArgs.GetValues(key);

                for (int i = 0, loopTo = values.Length - 1; i <= loopTo; i++)
                {
                    // The flag puts an ampersand between pairs but not before the first, and each
                    // value of a repeated key becomes its own pair.
                    if (modifiedStartUpArgs == true)
                        startInfoArgs.Append("&");

                    startInfoArgs.AppendFormat("{0}={1}", key, HttpUtility.UrlEncode(values[i]));
                    modifiedStartUpArgs = true;
                }
            }

            string startFile;

            string startArgs = startInfoArgs.ToString();

            startFile = startupArgs[mStartapplicationArgumentName];

            if (string.IsNullOrEmpty(startFile))
                ConfigReader.GetStartAppFromConfig(ref startFile, ref startArgs);

            if (string.IsNullOrEmpty(startFile))
                startFile = Properties.Settings.Default.StartApplication;

            if (string.IsNullOrEmpty(startFile))
            {
                Log.WriteEntry(LogType.LogInfo, $"Launching eSign from the start menu by default");
                startFile = ClientEnvironment.GetStartMenuPath(ClientEnvironment.ClientApplication.eSignClient);
            }

            // For an http or https URL ending in .application, the query is attached to the URL
            // itself and no separate arguments are passed; both checks ignore case.
            if (startFile.ToLower().EndsWith(".application") && startFile.ToLower().StartsWith("http"))
            {
                startFile += startArgs;
                startArgs = string.Empty;
            }

            Log.WriteEntry(LogType.LogInfo, "Start file name is " + startFile);
            Log.WriteEntry(LogType.LogInfo, "Start arguments are " + startArgs);
            Process.Start(startFile, startArgs);
            Log.WriteEntry(LogType.LogDebug, "Exit LaunchStartApp()");
        }

        /// <summary>
        /// Polls the print queue named in settings until it reads empty on two polls in a row, or
        /// until MaxWaitSeconds runs out. A count of -1 from a failed query also counts as empty.
        /// With CheckPrinterSeconds of 2, an already empty queue gives counts of 1 then 2 and
        /// finishes after a single 2-second sleep.
        /// </summary>
        private static bool WaitForPrinter()
        {
            bool printDone = false;
            int unchangedWaitCount = 0;
            DateTime begin = DateTime.Now;

            Log.WriteEntry(LogType.LogDebug, "Enter WaitForPrinter()");
            Log.WriteEntry(LogType.LogInfo, $"Max wait seconds is {MaxWaitSeconds}");

            using (var printMonitor = new PrintMonitor(Properties.Settings.Default.PrinterName))
            {
                while (DateTime.Now.Subtract(begin).TotalSeconds < MaxWaitSeconds)
                {
                    int queueJobCount = printMonitor.QueueCount;
                    Log.WriteEntry(LogType.LogInfo, $"There are {queueJobCount} documents in the print queue");

                    if (queueJobCount < 1)
                        unchangedWaitCount++;
                    else
                        unchangedWaitCount = 0;

                    if (unchangedWaitCount > 1)
                    {
                        printDone = true;
                        break;
                    }

                    Thread.Sleep(CheckPrinterSeconds * 1000);
                }
            }

            Log.WriteEntry(LogType.LogInfo, "Waited " + DateTime.Now.Subtract(begin).TotalSeconds + " seconds");
            Log.WriteEntry(LogType.LogInfo, $"Done printing is {printDone}");
            Log.WriteEntry(LogType.LogDebug, "Exit WaitForPrinter()");
            return printDone;
        }

        /// <summary>
        /// Treats the file as finished once its last write time stays the same for two polls after
        /// it last changed; otherwise it gives up after maxWaitSeconds and returns false. The
        /// starting value is default(DateTime), so the first poll always counts as a change. With
        /// checkPrinterSeconds of 2 the counter goes 0, 1, 2, so a file that has stopped changing
        /// is accepted after about 4 seconds.
        /// </summary>
        private static bool WaitForPrinter(string outputFilePath)
        {
            bool printDone = false;
            int maxWaitSeconds = MaxWaitSeconds;
            int checkPrinterSeconds = CheckPrinterSeconds;
            int unchangedWaitCount = 0;
            DateTime begin = DateTime.Now;
            DateTime lastWriteTime = default;

            Log.WriteEntry(LogType.LogDebug, "Enter WaitForPrinter()");
            Log.WriteEntry(LogType.LogInfo, "Waiting for " + outputFilePath);
            Log.WriteEntry(LogType.LogInfo, $"Max wait seconds is {maxWaitSeconds}");
            Log.WriteEntry(LogType.LogInfo, $"Wait for changed timeout seconds is {checkPrinterSeconds}");

            // A maxWaitSeconds of zero or less skips the loop entirely and returns false.
            while (DateTime.Now.Subtract(begin).TotalSeconds < maxWaitSeconds)
            {
                var outputInfo = new FileInfo(outputFilePath);
                // FileInfo reports a fixed time for a file that doesn't exist, so a missing file
                // also reads as unchanged from poll to poll.
                DateTime currentWriteTime = outputInfo.LastWriteTime;
                Log.WriteEntry(LogType.LogInfo, $"File length: {(outputInfo.Exists ? outputInfo.Length : 0)}");
                Log.WriteEntry(LogType.LogInfo, "LastWriteTime: " + currentWriteTime.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss.fffffff"));

                if (currentWriteTime != lastWriteTime)
                {
                    unchangedWaitCount = 0;
                    lastWriteTime = currentWriteTime;
                }
                else
                {
                    unchangedWaitCount++;
                }

                if (unchangedWaitCount > 1)
                {
                    printDone = true;
                    break;
                }

                Thread.Sleep(checkPrinterSeconds * 1000);
            }

            Log.WriteEntry(LogType.LogInfo, $"Waited {DateTime.Now.Subtract(begin).TotalSeconds} seconds");
            Log.WriteEntry(LogType.LogInfo, $"Done printing is {printDone}");
            Log.WriteEntry(LogType.LogDebug, "Exit WaitForPrinter()");
            return printDone;
        }
    }
}
