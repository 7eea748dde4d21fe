/*
 * Defines a serializable event-args class whose status, message and receipt number are plain
 * get/set properties over backing fields, and, in a second namespace, the pipe name constant.
 * MessageSerializers.DeserializeMessage builds this class, so its three properties match the three
 * '¥'-separated parts of a message.
 */
namespace ESSClientApi.Utils
{
    [System.Serializable]
    public class PackageCompletedEventArgs : System.EventArgs, IEssClientApiEventArgs
    {
        private string m_status;
        private string m_message;
        private string m_receiptNumber;

        public string status
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;
            }
        }

        public string message
        {
            get
            {
                return m_message;
            }
            set
            {
                m_message = value;
            }
        }

        public string receiptNumber
        {
            get
            {
                return m_receiptNumber;
            }
            set
            {
                m_receiptNumber = value;
            }
        }
    }
}
namespace ESSClientApi
{
    public class esignConstants
    {
        /// <summary>
        /// Shared string constant holding a named pipe's name.
        /// </summary>
        public const string ESIGN_PIPE_NAME = "esignPipe";
    }
}
