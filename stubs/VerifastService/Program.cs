// Stand-in for the Verifast signature pad service: listens on the HostName and Port of the Tablet in a
// device settings file and answers each request (its length as 8 hex digits, then the Transaction XML)
// with a reply framed the same way. SignatureCapture and Receipt requests are answered at once with a
// BMP written beside the image given at start, from that image, as the customer's signature; Cancel is
// acknowledged.
// Start: mono VerifastService.exe <device settings file> <signature image>
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace VerifastService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: VerifastService.exe <device settings file> <signature image>");
                Environment.Exit(2);
            }
            TcpListener listener = Start(args[0], args[1]);
            Console.WriteLine("Verifast stand-in listening on " + listener.LocalEndpoint);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts answering on the settings file's host and port; Stop the listener to end.</summary>
        public static TcpListener Start(string deviceSettingsPath, string signatureImagePath)
        {
            DataRow tablet;
            using (DataSet settings = new DataSet())
            {
                settings.ReadXml(deviceSettingsPath);
                tablet = settings.Tables["Tablet"].Rows[0];
            }
            var listener = new TcpListener(IPAddress.Parse((string)tablet["HostName"]), int.Parse((string)tablet["Port"]));
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        System.Net.Sockets.TcpClient client = listener.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(_ => Answer(client, signatureImagePath));
                    }
                }
                catch (SocketException) { } // stopped
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(System.Net.Sockets.TcpClient client, string signatureImagePath)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false)))
            using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)))
            {
                string length = ReadChars(reader, 8);
                if (length.Length < 8)
                    return; // a connection test
                XElement request = XDocument.Parse(ReadChars(reader, Convert.ToInt32(length, 16))).Root.Element("Input").Element("Requests").Element("Request");
                var response = new XElement("Response", new XAttribute("reqTypCd", (string)request.Attribute("reqTypCd")), new XAttribute("reqNbr", (string)request.Attribute("reqNbr")));
                switch ((string)request.Attribute("reqTypCd"))
                {
                    case "77700": // Cancel
                        response.Add(new XAttribute("successYN", "Y"));
                        break;
                    case "77701": // SignatureCapture
                    case "77708": // Receipt
                        response.Add(new XAttribute("successYN", "Y"), new XElement(request.Element("Receipt") != null ? "Receipt" : "SignatureCapture",
                            new XAttribute("fileName", WriteSignature(signatureImagePath, (string)request.Attribute("reqNbr")))));
                        break;
                    default:
                        response.Add(new XAttribute("successYN", "N"), new XElement("Errors", new XElement("Error",
                            new XElement("ErrorNbr", "1"), new XElement("ErrorMsg", "Request type not supported"))));
                        break;
                }
                string reply = new XDocument(new XElement("Transaction", new XElement("Output", new XElement("Responses", response)))).ToString();
                writer.Write(reply.Length.ToString("X8") + reply);
                writer.Flush();
            }
        }

        private static string WriteSignature(string signatureImagePath, string requestNumber)
        {
            string fileName = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(signatureImagePath)), requestNumber + ".bmp");
            using (var image = new Bitmap(signatureImagePath))
                image.Save(fileName, ImageFormat.Bmp);
            return fileName;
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
