using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using selbeVio.Common.ClientTools;

namespace selbeVio.eSign.PackageUploader
{
    /// <summary>
    /// Sends the queued packages of EsignEnvironment.PackageManager to the server, one at a time,
    /// in a background loop: each sent or cancelled package moves to the Processed folder; a package that fails
    /// stays in the queue and is tried again on the next pass. Events are raised on the thread that
    /// created the manager (the UI thread), since their handlers update forms.
    /// </summary>
    public class TransferManager
    {
        public class TransferResult
        {
            public bool Success { get; set; }
            public string ReceiptNumber { get; set; }
            public long PackageId { get; set; }
            public int FormSetId { get; set; }
            public Exception Ex { get; set; }
        }

        public class TransferEventArgs : EventArgs
        {
            public TransferEventArgs(TransferResult result)
            {
                Result = result;
            }

            public TransferResult Result { get; }
        }

        public delegate void TransferShutdownHandler();
        public delegate void PackagesFailingHandler();

        public event TransferShutdownHandler OnTransferShutdown;
        public event EventHandler<TransferEventArgs> OnPackageTransfer;
        public event PackagesFailingHandler OnPackagesFailing;

        /// <summary>
        /// How long the loop waits before trying the packages in error again.
        /// </summary>
        internal static TimeSpan RetryInterval { get; set; } = TimeSpan.FromMinutes(1);

        private readonly LogFile mLogger;
        private readonly SynchronizationContext mContext = SynchronizationContext.Current;
        private readonly AutoResetEvent mWake = new AutoResetEvent(false);
        private readonly object mGate = new object();
        private Task mLoop;
        private bool mShutdownRequested;

        public TransferManager(LogFile logger)
        {
            mLogger = logger;
        }

        /// <summary>
        /// Starts the transfer loop, or wakes it when it waits for the next pass.
        /// </summary>
        public void ProcessAsync()
        {
            lock (mGate)
            {
                if (mShutdownRequested)
                    return;

                if (mLoop == null)
                    mLoop = Task.Run(TransferLoopAsync);
                else
                    mWake.Set();
            }
        }

        /// <summary>
        /// Ends the loop once the package in transfer is done; OnTransferShutdown follows.
        /// </summary>
        public void RequestShutdown()
        {
            lock (mGate)
            {
                mShutdownRequested = true;
                mWake.Set();
                if (mLoop != null)
                    return;
            }

            Raise(() => OnTransferShutdown?.Invoke());
        }

        private async Task TransferLoopAsync()
        {
            mLogger.Write(Log.LogLevel.Trace, "Enter TransferManager.TransferLoopAsync");
            while (!mShutdownRequested)
            {
                bool failing = false;
                QueuedPackage[] packages = null;
                Raise(() => packages = EsignEnvironment.PackageManager.Packages.ToArray());

                foreach (var package in packages)
                {
                    if (mShutdownRequested)
                        break;

                    if (package.Status == PackageManager.TransferStatus.Cancelling)
                    {
                        // A cancelled package leaves the upload queue, so the next start does not queue it again.
                        MoveToProcessed(package);
                        Raise(() => OnPackageTransfer?.Invoke(this, new TransferEventArgs(new TransferResult { ReceiptNumber = package.ReceiptNumber, Ex = new OperationCanceledException("The package transfer was cancelled") })));
                    }
                    else if (package.Status == PackageManager.TransferStatus.Queued || package.Status == PackageManager.TransferStatus.Error)
                        failing |= !await TransferAsync(package);
                }

                if (failing)
                    Raise(() => OnPackagesFailing?.Invoke());

                mWake.WaitOne(RetryInterval);
            }

            mLogger.Write(Log.LogLevel.Trace, "Exit TransferManager.TransferLoopAsync");
            Raise(() => OnTransferShutdown?.Invoke());
        }

        private async Task<bool> TransferAsync(QueuedPackage package)
        {
            var result = new TransferResult { ReceiptNumber = package.ReceiptNumber };
            mLogger.Write(Log.LogLevel.Trace, "Enter TransferManager.TransferAsync " + package.ReceiptNumber);

            try
            {
                var packageModel = JsonConvert.DeserializeObject<PackageModel>(File.ReadAllText(Path.Combine(package.ArchivePath, "Archive.json")));
                result.FormSetId = packageModel.formSetId;
                result.PackageId = await ServerTools.SavePackage(packageModel);
                MoveToProcessed(package);

                result.Success = true;
                mLogger.Write(Log.LogLevel.Detail, $"Package {package.ReceiptNumber} was transferred as package {result.PackageId}");
            }
            catch (Exception ex)
            {
                // The server's messages for a refused package are the inner exceptions.
                result.Ex = ex;
                if (ex is AggregateException aggregate && aggregate.InnerExceptions.Count > 0)
                    result.Ex = new Exception(string.Join(Environment.NewLine, aggregate.Flatten().InnerExceptions.Select(e => e.Message)), ex);
                mLogger.Write(Log.Severity.Warn, $"Exception transferring package {package.ReceiptNumber}: {result.Ex.Message}");
            }

            Raise(() =>
            {
                if (result.Success)
                    package.Status = PackageManager.TransferStatus.Transferred;
                OnPackageTransfer?.Invoke(this, new TransferEventArgs(result));
            });
            mLogger.Write(Log.LogLevel.Trace, "Exit TransferManager.TransferAsync");
            return result.Success;
        }

        private static void MoveToProcessed(QueuedPackage package)
        {
            string processedPath = Path.Combine(ArchiveTools.ArchivePath, "Processed", package.ReceiptNumber);
            if (Directory.Exists(processedPath))
                Directory.Delete(processedPath, true);
            Directory.Move(package.ArchivePath, processedPath);
        }

        private void Raise(Action action)
        {
            if (mContext == null)
                action();
            else
                mContext.Send(_ => action(), null);
        }
    }
}
