/*
 * Turns an IEssClientApiEventArgs into UTF-16 bytes by joining receiptNumber, status and message
 * with '¥', and back again. Deserializing always builds a PackageCompletedEventArgs, whatever
 * concrete type was serialized.
 */
using System.Text;

namespace ESSClientApi.Utils
{
    public sealed class MessageSerializers
    {
        private const char MessageSeparatorChar = '¥';

        public static byte[] SerializeMessage(IEssClientApiEventArgs message)
        {
            var messageString = string.Format("{0}{1}{2}{3}{4}", message.receiptNumber, MessageSeparatorChar, message.status, MessageSeparatorChar, message.message);
            return Encoding.Unicode.GetBytes(messageString);
        }

        public static IEssClientApiEventArgs DeserializeMessage(byte[] bMessage)
        {
            string[] sMessage = Encoding.Unicode.GetString(bMessage).Split(MessageSeparatorChar);
            // The parts are taken by position. A field that contains '¥' shifts the later parts,
            // and fewer than three parts throws IndexOutOfRangeException.
            return new PackageCompletedEventArgs { receiptNumber = sMessage[0], status = sMessage[1], message = sMessage[2] };
        }
    }
}
