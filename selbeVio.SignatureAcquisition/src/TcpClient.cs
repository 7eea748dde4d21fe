using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace selbeVio.SignatureAcquisition
{
    /// <summary>
    /// Blocking request and reply with the Verifast pad service. The message goes out as the
    /// caller framed it (its length as 8 hex digits, then the XML); the reply comes back framed
    /// the same way and its XML is returned, or an empty string when the service closes without one.
    /// </summary>
    internal static class TcpClient
    {
        internal static bool TestConnection(string hostName, int port)
        {
            try
            {
                using (var client = new System.Net.Sockets.TcpClient(hostName, port))
                {
                    return client.Connected;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        internal static string SendMessage(string hostName, int port, string message)
        {
            using (var client = new System.Net.Sockets.TcpClient(hostName, port))
            using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)))
            using (var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false)))
            {
                writer.Write(message);
                writer.Flush();

                string length = ReadChars(reader, 8);
                return length.Length == 8 ? ReadChars(reader, Convert.ToInt32(length, 16)) : string.Empty;
            }
        }

        private static string ReadChars(TextReader reader, int count)
        {
            char[] buffer = new char[count];
            int read = 0;
            int n;
            while (read < count && (n = reader.Read(buffer, read, count - read)) > 0)
                read += n;
            return new string(buffer, 0, read);
        }
    }
}
