namespace ESSClientApi.Utils
{
    /// <summary>
    /// The fields of a completion message that MessageSerializers writes and reads.
    /// </summary>
    public interface IEssClientApiEventArgs
    {
        string receiptNumber { get; set; }
        string status { get; set; }
        string message { get; set; }
    }
}
