/*
 * Holds one package's upload state for display and raises PropertyChanged from every settable
 * property, so a bound grid refreshes as status, error, attempt times and retry count change; the
 * receipt number and archive path are fixed at construction.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace selbeVio.eSign.PackageUploader
{
    /// <summary>
    /// A package in the upload queue: StatusForm shows each public property as a column, and the
    /// grid follows the changes through PropertyChanged.
    /// </summary>
    public class QueuedPackage : INotifyPropertyChanged
    {
        private PackageManager.TransferStatus mStatus;
        private Exception mUploadException;
        /// <summary>
        /// Both attempt times start at DateTime.MinValue until a value is assigned.
        /// </summary>
        private DateTime mFirstAttemptTime = DateTime.MinValue;
        private DateTime mLastAttemptTime = DateTime.MinValue;
        private int mRetries;

        public event PropertyChangedEventHandler PropertyChanged;

        public QueuedPackage(string receiptNumber, string archivePath)
        {
            ReceiptNumber = receiptNumber;
            ArchivePath = archivePath;
        }

        public string ReceiptNumber { get; }

        public PackageManager.TransferStatus Status { get => mStatus; set => Set(ref mStatus, value); }

        public Exception UploadException { get => mUploadException; set => Set(ref mUploadException, value); }

        public DateTime FirstAttemptTime { get => mFirstAttemptTime; set => Set(ref mFirstAttemptTime, value); }

        public DateTime LastAttemptTime { get => mLastAttemptTime; set => Set(ref mLastAttemptTime, value); }

        public int Retries { get => mRetries; set => Set(ref mRetries, value); }

        public string ArchivePath { get; }

        /// <summary>
        /// Raises the event even when the value is unchanged; CallerMemberName fills in the calling
        /// property's name, so a Retries assignment reports Retries.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
