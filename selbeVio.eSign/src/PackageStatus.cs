namespace selbeVio.eSign
{
    /// <summary>
    /// The receipt number of a package and the state it is in; the state travels to the server as
    /// a number in PackageModel.status.
    /// </summary>
    public class PackageStatus
    {
        public enum PackageStates
        {
            New = 0,
            OnHold = 1,
            ReadyForCompletion = 2,
            ReadyToCreateOLEPackage = 3,
            PendingOLE = 4,
            OLEPackageError = 5,
            WorkflowPackageError = 6
        }

        public PackageStatus(string receiptNumber)
        {
            ReceiptNumber = receiptNumber;
        }

        public string ReceiptNumber { get; }

        public PackageStates State { get; set; } = PackageStates.New;
    }
}
