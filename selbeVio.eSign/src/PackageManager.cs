/*
 * Keeps the list of packages waiting for upload and relays the upload component's events to the
 * rest of the program. The constructor opens the log, rebuilds the queue from archive folders left
 * on disk, and creates the TransferManager with handlers for its shutdown, transfer and failure
 * events. Nothing is transferred until Initialize or Add calls ProcessAsync. Each transfer result
 * updates the matching entry by receipt number and is passed on through OnPackageSent. A transfer
 * shutdown clears the list and closes the log.
 */
using selbeVio.Common.ClientTools;
using selbeVio.eSign.PackageUploader;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using static selbeVio.eSign.PackageUploader.TransferManager;

namespace selbeVio.eSign
{
    public class PackageManager
    {
        #region Enums

        /// <summary>
        /// Of these states, this class sets Queued, Cancelling, Cancelled and Error; a successful
        /// transfer removes the entry instead of marking it.
        /// </summary>
        public enum TransferStatus
        {
            Unknown,
            Queued,
            Transferred,
            Error,
            Cancelling,
            Cancelled
        }

        #endregion

        #region Delegates

        public delegate void PackageSentHandler(TransferResult transferResult);
        public delegate void BackgroundShutdownHandler();
        public delegate void PackagesFailingHandler();

        #endregion

        #region Events

        public event BackgroundShutdownHandler OnBackgroundShutdown;
        public event PackagesFailingHandler OnPackagesFailing;
        /// <summary>
        /// Raised with each transfer result that matches a queued package, successful or failed.
        /// </summary>
        public event PackageSentHandler OnPackageSent;

        #endregion

        #region Fields

        private PackageUploader.TransferManager transferManager;
        /// <summary>
        /// BindingList raises ListChanged on Add, Remove and Clear, so a bound view follows the
        /// queue. Entries are found by ReceiptNumber with FirstOrDefault, so if two share a number,
        /// the first one wins.
        /// </summary>
        public BindingList<QueuedPackage> Packages { get; } = new BindingList<QueuedPackage>();
        /// <summary>
        /// Set only by InitializeLog, which the constructor calls before the archive scan and
        /// before creating the TransferManager that receives it.
        /// </summary>
        internal LogFile Logger { get; private set; }

        #endregion
        
        #region Constructors

        public PackageManager()
        {
            // Open the Archive Log
            InitializeLog();

            // Look for any existing transfers in the archive folder
            DirectoryInfo info = new DirectoryInfo(ArchiveTools.ArchivePath);
            if (info.Exists)
            {
                foreach (DirectoryInfo folder in info.GetDirectories())
                {
                    string receiptNumber = folder.Name;
                    // Names are compared in lower case, so Logs or PROCESSED are skipped too;
                    // every other subfolder is treated as one package named by its receipt number.
                    if (receiptNumber.ToLower() != "logs" && receiptNumber.ToLower() != "processed")
                    {
                        // The wildcard can match other Archive.* files, so the exact-name filter
                        // keeps only the two accepted names.
                        var archiveFound = folder.GetFiles("Archive.*", SearchOption.TopDirectoryOnly)
                                            .Where((f) => f.Name == "Archive.xml" || f.Name == "Archive.json")
                                            .ToArray();
                        // A folder counts as a package only with exactly one archive file; none,
                        // or both Archive.xml and Archive.json (2 matches), sends it to the delete
                        // branch.
                        if (archiveFound.Length == 1)
                        {
                            var package = new QueuedPackage(receiptNumber, folder.FullName);
                            package.Status = TransferStatus.Queued;
                            Packages.Add(package);
                        }
                        else
                        {
                            try
                            {
                                // Any exception from the recursive delete is swallowed, so a
                                // folder that can't be removed stays and is scanned again the next
                                // time a PackageManager is built.
                                Directory.Delete(folder.FullName, true);
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
            }

            // Create the transfer manager
            transferManager = new PackageUploader.TransferManager(Logger);
            // The handlers are attached in the constructor, before Initialize or Add can call
            // ProcessAsync.
            transferManager.OnTransferShutdown += TransferManager_Shutdown;
            transferManager.OnPackageTransfer += TransferManager_PackageTransfer;
            transferManager.OnPackagesFailing += TransferManager_TransferFailure;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Calling this after subscribing to this class's events lets the first results reach those
        /// handlers.
        /// </summary>
        public void Initialize()
        {
            // Kick off the first transfer
            transferManager.ProcessAsync();
        }


        public void Add(string archivePath)
        {
            Logger.Write(Log.LogLevel.Trace, "Enter PackageManager.Add");

            // Queue up the package for transfer
            string receiptNumber = new DirectoryInfo(archivePath).Name;
            var package = new QueuedPackage(receiptNumber, archivePath);
            package.Status = TransferStatus.Queued;
            Packages.Add(package);
            // The outcome arrives later through TransferManager_PackageTransfer.
            transferManager.ProcessAsync();
            Logger.Write(Log.LogLevel.Detail, "Package " + receiptNumber + " added to the transfer queue");
            Logger.Write(Log.LogLevel.Trace, "Exit PackageManager.Add");
        }

        /// <summary>
        /// Only marks the package Cancelling and doesn't call the TransferManager. The next failed
        /// result for it turns the mark into Cancelled, while a successful one removes the entry.
        /// An unknown receipt number changes nothing.
        /// </summary>
        public void Cancel(string receiptNumner)
        {
            Logger.Write(Log.LogLevel.Trace, "Enter PackageManager.Cancel");

            // Look for the package to cancel by their receipt number
            var package = Packages.FirstOrDefault((p) => p.ReceiptNumber == receiptNumner);
            if (package != null)
            {
                package.Status = TransferStatus.Cancelling;
                Logger.Write(Log.LogLevel.Detail, "Cancelling package " + package.ReceiptNumber);
            }
            Logger.Write(Log.LogLevel.Trace, "Exit PackageManager.Cancel");
        }

        /// <summary>
        /// Cancelled packages are left alone; only Error entries go back to Queued before
        /// processing restarts.
        /// </summary>
        public void RetryErrorPackages()
        {
            // Reset the status of any error packages so that they will be attempted again
            foreach (QueuedPackage package in Packages)
            {
                if (package.Status == TransferStatus.Error)
                {
                    package.Status = TransferStatus.Queued;
                }
            }

            //  Start the transfer up again
            transferManager.ProcessAsync();
        }

        /// <summary>
        /// Only a request: the list is cleared and the log closed later, in
        /// TransferManager_Shutdown, when the transfer manager raises its shutdown event.
        /// </summary>
        public void Shutdown()
        {
            Logger.Write(Log.LogLevel.Trace, "Enter PackageManager.Shutdown");
            // Kill the transfer manager and any transferring the packages
            transferManager.RequestShutdown();
            Logger.Write(Log.LogLevel.Trace, "Exit PackageManager.Shutdown");
        }

        /// <summary>
        /// Cancelling and Error entries count as waiting, along with Queued; Cancelled, Transferred
        /// and Unknown don't. For example, 2 Queued, 1 Error and 1 Cancelled give 3.
        /// </summary>
        public int PackagesWaitingForTransfer()
        {
            var waiting = 0;
            // Count the packages that are still waiting to be transferred, so that if the exit takes a while the transfer form
            // can show the correct number remaining
            foreach (QueuedPackage package in Packages)
            {
                if (package.Status == TransferStatus.Cancelling || package.Status == TransferStatus.Error || package.Status == TransferStatus.Queued)
                {
                    waiting++;
                }
            }

            return waiting;
        }
        #endregion

        #region Transfer Manager event handlers

        /// <summary>
        /// Order matters: OnBackgroundShutdown subscribers run with the list already empty and the
        /// log still open, and CloseLog comes last.
        /// </summary>
        private void TransferManager_Shutdown()
        {
            // The transfer manager has shutdown, close down everything
            Packages.Clear();
            OnBackgroundShutdown?.Invoke();
            CloseLog();
        }

        private void TransferManager_PackageTransfer(object sender, TransferEventArgs e)
        {
            // A package transfer occurred, find the corresponding queued package and update it 
            var package = Packages.FirstOrDefault((p) => p.ReceiptNumber == e.Result.ReceiptNumber);
            // A result whose receipt number isn't in the list, including one already removed, is
            // ignored and doesn't raise OnPackageSent.
            if (package != null)
            {
                if (e.Result.Success == true)
                {
                    // Successful, so remove it from the list
                    Packages.Remove(package);
                }
                else
                {
                    // Not successful, so flag it either cancelled or in error and keep track of the error stats
                    if (package.Status == TransferStatus.Cancelling)
                    {
                        package.Status = TransferStatus.Cancelled;
                    }
                    else
                    {
                        package.Status = TransferStatus.Error;
                    }
                    package.UploadException = e.Result.Ex;
                    // Retries counts repeat failures only. FirstAttemptTime is still MinValue on
                    // the first attempt, so the first failure leaves Retries at 0 and the second
                    // makes it 1.
                    if (package.FirstAttemptTime != DateTime.MinValue) package.Retries++;
                }
                // Raised for success and failure alike, after the entry has been removed or
                // marked.
                OnPackageSent?.Invoke(e.Result);
                DateTime dt = DateTime.Now;
                // FirstAttemptTime is written once, on the first attempt; LastAttemptTime is
                // written on every attempt, even for an entry just removed.
                if (package.FirstAttemptTime == DateTime.MinValue) package.FirstAttemptTime = dt;
                package.LastAttemptTime = dt;

            }
        }

        /// <summary>
        /// Forwards the TransferManager's failing signal to this class's OnPackagesFailing
        /// subscribers unchanged.
        /// </summary>
        public void TransferManager_TransferFailure()
        {
            OnPackagesFailing?.Invoke();
        }
        #endregion


        #region Logging

        public void InitializeLog()
        {
            // The log goes under the default log directory in selbeVio.eSign\Uploader Logs;
            // FileJanitor then cleans its .log files with the same arguments later used for the
            // old folder.
            Logger = new LogFile("22", Path.Combine(LogFile.GetDefaultDirectory(), "selbeVio.eSign\\Uploader Logs"), 3, true, false);
            FileJanitor.CleanUpFiles(Logger.LogDirectory, "log", 120, true);

            // If the old eSign\Uploader Logs folder exists move its contents to the new location
            try
            {
                // While the older eSign\Uploader Logs folder exists under the common application
                // data path, its logs are cleaned and moved into the current log directory on each
                // construction.
                string oldLogDirectory = Path.Combine(EsignEnvironment.CommonAppDataPath, "eSign\\Uploader Logs");
                if (Directory.Exists(oldLogDirectory))
                {
                    FileJanitor.CleanUpFiles(oldLogDirectory, "log", 120, true);
                    FileJanitor.MoveLogFiles(oldLogDirectory, Logger.LogDirectory);
                }
            }
            catch (Exception ex)
            {
                // A failure here only writes a log entry, so construction continues.
                Logger.Write(Log.LogLevel.Detail, "Exception moving old log files: " + ex.Message);
            }
        }

        /// <summary>
        /// Called from TransferManager_Shutdown after OnBackgroundShutdown subscribers have run.
        /// </summary>
        public void CloseLog()
        {
            Logger.Close();
        }

        #endregion
    }
}
