using selbeVio.Common.ClientTools;
using selbeVio.SignatureAcquisition.Common;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web.Script.Serialization;
using System.Xml;

namespace selbeVio.SignatureAcquisition
{
    public class VerifastSignatureSystem : ISignatureSystem
    {
        /// <summary>
        /// Values are written as decimal text into the reqTypCd attribute, so SignatureCapture
        /// becomes "77701". Of these codes, the request builders here use Cancel, SignatureCapture
        /// and Receipt.
        /// </summary>
        private enum RequestTypeCode
        {
            Cancel = 77700,
            SignatureCapture = 77701,
            PinSet = 77702,
            PinChange = 77703,
            PinReset = 77704,
            CardholderVerification = 77705,
            Reserved = 77706,
            TellerSessionReceipt = 77707,
            Receipt = 77708,
            GetCardHolderVerificationInformation = 77709
        }

        /// <summary>
        /// Every field is copied verbatim as a string from the reply. Success holds the raw
        /// successYN value, which the completion handler compares with "Y". ErrorNumber and
        /// ErrorMessage stay null when the reply has no Errors/Error node.
        /// </summary>
        public struct GeneralResponse
        {
            public string Success;
            public string RequestTypeCode;
            public string RequestNumber;
            public string ErrorNumber;
            public string ErrorMessage;
        }

        /// <summary>
        /// mHostName and mPort are set by InitializeSignatureSystem and read both by the worker and
        /// by CancelAcquisition.
        /// </summary>
        private string mHostName;
        private int mPort;
        /// <summary>
        /// Runs one request at a time: StartAcquisition does nothing while it is busy.
        /// </summary>
        private BackgroundWorker mRequestBackgroundWorker;
        private bool mSimulateTablet;
        private bool mSignatureSystemInitialized;
        /// <summary>
        /// Holds the reqNbr of the last successful reply, not image data. CancelAcquisition sends
        /// its cancel request only while this is empty.
        /// </summary>
        private string mSignatureData;
        /// <summary>
        /// Path reported by the pad. An empty value means no usable signature, which is what
        /// IsSignatureValid and GetSignatureImage test.
        /// </summary>
        private string mSignatureCaptureFileName = string.Empty;

        /// <summary>
        /// StartAcquiring is raised synchronously from StartAcquisition before the worker starts.
        /// DoneAcquiring is raised from the worker's completion handler.
        /// </summary>
        public event StartAcquiringEventHandler StartAcquiring;
        public event DoneAcquiringEventHandler DoneAcquiring;


        #region ISignatureSystem Properties

        /// <summary>
        /// Reports false, and ShowText and ShowImage below do nothing.
        /// </summary>
        public bool DisplaySupport
        {
            get { return false; }
        }

        /// <summary>
        /// The setter lets callers overwrite the stored request number, which changes whether
        /// CancelAcquisition sends a cancel message.
        /// </summary>
        public string SignatureData
        {
            get { return mSignatureData; }
            set { mSignatureData = value; }
        }

        public bool SignatureSystemInitialized
        {
            get { return mSignatureSystemInitialized; }
        }

        public SystemType SignatureSystemType
        {
            get { return SystemType.Verifast; }
        }

        #endregion

        #region Custom Properties

        public AcquisitionControl Parent { get; }

        public LogFile Log { get; set; }

        public bool ShowLogo { get; set; }

        public bool ShowSignatureArea { get; set; }

        /// <summary>
        /// This get-only auto property is not assigned in the constructor, so it always reads
        /// false.
        /// </summary>
        public bool IsTabletPC { get; }

        #endregion

        /// <summary>
        /// Parent must be non-null, because StartAcquisition and the completion handler draw on it.
        /// Cancellation support lets CancelAsync succeed. ProgressChanged never fires, because
        /// WorkerReportsProgress is false.
        /// </summary>
        public VerifastSignatureSystem(AcquisitionControl parent)
        {
            Parent = parent;

            mRequestBackgroundWorker = new BackgroundWorker();
            mRequestBackgroundWorker.WorkerReportsProgress = false;			
            mRequestBackgroundWorker.WorkerSupportsCancellation = true;
            mRequestBackgroundWorker.DoWork += new DoWorkEventHandler(RequestBackgroundWorker_DoWork);
            mRequestBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(RequestBackgroundWorker_ProgressChanged);
            mRequestBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RequestBackgroundWorker_RunWorkerCompleted);			
        }

        #region ISignatureSystem Methods

        /// <summary>
        /// The "Tablet" table's first row overrides the defaults. A non-numeric Port keeps the
        /// default, so "6000" gives 6000 but "abc" leaves 5051. A failed connection test leaves the
        /// initialized flag as it was, because this method only ever sets it to true.
        /// </summary>
        public void InitializeSignatureSystem(DataSet deviceSettings, bool simulateTablet = false)
        {
            WriteToLog((int)LogLevel.FullDebug, "Enter InitializeSignatureSystem()");
            mSimulateTablet = simulateTablet;

            mHostName = "127.0.0.1";
            mPort = 5051;

            if (deviceSettings.Tables.Contains("Tablet") && deviceSettings.Tables["Tablet"].Rows.Count > 0)
            {
                if (deviceSettings.Tables["Tablet"].Rows[0]["HostName"] != DBNull.Value)
                {
                    mHostName = (string)deviceSettings.Tables["Tablet"].Rows[0]["HostName"];
                }

                int port;
                if (deviceSettings.Tables["Tablet"].Rows[0]["Port"] != DBNull.Value && int.TryParse(deviceSettings.Tables["Tablet"].Rows[0]["Port"].ToString(), out port))
                {
                    mPort = port;
                }
                WriteToLog((int)LogLevel.Diagnostic, string.Format("Verifast configured ip:{0} port:{1}", mHostName, mPort));
            }
            else
            {
                WriteToLog((int)LogLevel.Diagnostic, string.Format("Verifast DEFAULT configured ip:{0} port:{1}", mHostName, mPort));
            }

            // Short-circuit evaluation means that with simulateTablet set, no test connection is
            // attempted at all.
            if (simulateTablet || TcpClient.TestConnection(mHostName, mPort))
            {
                mSignatureSystemInitialized = true;
            }
            WriteToLog((int)LogLevel.Diagnostic, string.Format("Verifast initialized:{0}", mSignatureSystemInitialized));
            WriteToLog((int)LogLevel.FullDebug, "Exit InitializeSignatureSystem()");
        }

        /// <summary>
        /// Returns true without reading the path.
        /// </summary>
        public bool ConfigureSignatureSystem(string deviceSettingsPath)
        {
            return true;
        }

        /// <summary>
        /// Reloads the file named by the last successful reply with Atalasoft. It passes the image
        /// through ImageTools ConvertImage, CropImage and ResizeImage to area.Size, then converts
        /// it to a Bitmap. It throws when there is no file name, for example after a failed
        /// acquisition, or when the file has been removed.
        /// </summary>
        public Bitmap GetSignatureImage(Rectangle area, int pagePixelWidth)
        {
            if (!string.IsNullOrEmpty(mSignatureCaptureFileName) && System.IO.File.Exists(mSignatureCaptureFileName))
            {
                return ImageTools.ResizeImage(ImageTools.CropImage(ImageTools.ConvertImage(new Atalasoft.Imaging.AtalaImage(mSignatureCaptureFileName))), area.Size).ToBitmap();
            }
            else
            {
                throw new Exception("Signature file was not found");
            }
        }

        public void ShowImage(DisplayParameters @params)
        {
        }

        public void ShowText(DisplayParameters @params)
        {
        }

        /// <summary>
        /// Only clears the flag. A running worker is not stopped, but StartAcquisition and
        /// CancelAcquisition then do nothing.
        /// </summary>
        public void ShutDownSignatureSystem()
        {
            mSignatureSystemInitialized = false;
        }

        /// <summary>
        /// A null displayText makes the worker send a plain signature-capture request instead of a
        /// receipt.
        /// </summary>
        public void StartAcquisition()
        {
            StartAcquisition(null);
        }

        /// <summary>
        /// Calls made while uninitialized or busy are dropped without raising any event. Both
        /// results are cleared first, so IsSignatureValid is false until a successful reply
        /// arrives.
        /// </summary>
        public void StartAcquisition(string[] displayText)
        {
            if (SignatureSystemInitialized)
            {
                if (!mRequestBackgroundWorker.IsBusy)
                {
                    mSignatureCaptureFileName = string.Empty;
                    mSignatureData = string.Empty;

                    Parent.DrawStringOnPictureBox("Waiting for customer to sign...");

                    if (StartAcquiring != null)
                    {
                        StartAcquiring(this, new StartAcquiringEventArgs());
                    }

                    // DoWork unpacks the array at index 0 and casts it back to string[].
                    mRequestBackgroundWorker.RunWorkerAsync(new object[] { displayText });
                }
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending. The worker sees the flag after its blocking
        /// send returns, so the completion handler then reports "Acquisition cancelled" instead of
        /// reading the reply.
        /// </summary>
        public void CancelAcquisition()
        {
            string message;

            message = "";

            if (SignatureSystemInitialized)
            {
                if (mRequestBackgroundWorker.IsBusy)
                {
                    mRequestBackgroundWorker.CancelAsync();

                    //  If the signature data is not present
                    if (string.IsNullOrEmpty(mSignatureData))
                    {
                        //  Send the cancel Message
                        message = XmlDocumentToString(CreateCancelRequest());

                        //  Send the cancel messaga as fire an forget
                        try
                        {
                            // The log shows the same eight-digit hex length prefix that is sent.
                            WriteToLog((int)LogLevel.Diagnostic, string.Format("Sending cancel message: {0:X8}{1}", message.Length, message));

                            // The result of the send is ignored. Any exception is logged and
                            // swallowed, so cancelling never throws from here.
                            TcpClient.SendMessage(mHostName, mPort, string.Format("{0}{1}", message.Length.ToString("X8"), message));
                        }
                        catch (Exception ex)
                        {
                            WriteToLog((int)LogLevel.Diagnostic, string.Format("Exception cancelling verifast acquisition: {0}", ex.Message));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests only that a file name is stored; the file's existence is checked elsewhere. The
        /// completion handler clears the name when the file is missing.
        /// </summary>
        public bool IsSignatureValid()
        {
            return !string.IsNullOrEmpty(mSignatureCaptureFileName);
        }

        /// <summary>
        /// Reads the settings XML into a DataSet and returns "host:port" from the Tablet table's
        /// first row, for example host h with Port "5051" gives "h:5051". The literal defaults are
        /// returned when the file or the values are absent. Exceptions from ReadXml propagate after
        /// the finally disposes the set.
        /// </summary>
        public string GetDescription(string deviceSettingsPath)
        {
            string hostName = "0.0.0.0.0";
            string port = "0";
            DataTable table = null;
            DataSet deviceSettings = new DataSet();

            if (File.Exists(deviceSettingsPath))
            {
                try
                {
                    deviceSettings = new DataSet();
                    deviceSettings.ReadXml(deviceSettingsPath);
                    if (deviceSettings.Tables.Contains("Tablet"))
                    {
                        table = deviceSettings.Tables["Tablet"];

                        if (table.Columns.Contains("HostName") && table.Rows[0]["HostName"] != DBNull.Value)
                        {
                            hostName = (string)table.Rows[0]["HostName"];
                        }

                        if (table.Columns.Contains("Port") && table.Rows[0]["Port"] != DBNull.Value)
                        {
                            // The direct string cast relies on ReadXml without a schema typing the
                            // columns as strings.
                            port = (string)table.Rows[0]["Port"];
                        }
                    }
                }
                finally
                {
                    if (deviceSettings != null)
                    {
                        deviceSettings.Dispose();
                    }
                }
            }

            return string.Format("{0}:{1}", hostName, port);
        }

        #endregion

        #region Verifast Methods

        /// <summary>
        /// Builds Transaction/Input/Requests/Request under an XML 1.0 declaration. Transaction
        /// reqId and Request reqNbr each receive their own new GUID. reqTypCd is left empty for the
        /// specific builders, which find the Request node by that same path and fill it in.
        /// </summary>
        private XmlDocument CreateGeneralRequest()
        {
            XmlDocument document = new XmlDocument();
            XmlDeclaration xmldecl = null;
            XmlElement transaction = null;
            XmlElement input = null;
            XmlElement requests = null;
            XmlElement request = null;
            XmlAttribute attribute = null;
            Guid guid = new Guid();

            xmldecl = document.CreateXmlDeclaration("1.0", null, null);
            document.AppendChild(xmldecl);

            transaction = document.CreateElement("Transaction");

            attribute = document.CreateAttribute("reqId");
            guid = System.Guid.NewGuid();
            attribute.Value = guid.ToString();
            transaction.Attributes.Append(attribute);

            document.AppendChild(transaction);
            input = document.CreateElement("Input");
            transaction.AppendChild(input);
            requests = document.CreateElement("Requests");
            input.AppendChild(requests);

            request = document.CreateElement("Request");

            attribute = document.CreateAttribute("reqTypCd");
            request.Attributes.Append(attribute);

            attribute = document.CreateAttribute("reqNbr");
            guid = System.Guid.NewGuid();
            attribute.Value = guid.ToString();
            request.Attributes.Append(attribute);

            requests.AppendChild(request);
            return document;
        }

        /// <summary>
        /// Sets reqTypCd to 77701 and adds a SignatureCapture element asking for BMP output.
        /// </summary>
        private XmlDocument CreateSignatureRequest()
        {
            XmlDocument document;
            XmlNode request = null;
            XmlElement signatureCapture = null;
            XmlAttribute attribute;

            document = CreateGeneralRequest();
            request = document.SelectSingleNode("Transaction/Input/Requests/Request");
            request.Attributes["reqTypCd"].Value =
                Convert.ToInt32(RequestTypeCode.SignatureCapture).ToString();

            signatureCapture = document.CreateElement("SignatureCapture");

            //  Create and Append the image format attribute
            attribute = document.CreateAttribute("imageFormat");
            attribute.Value = "BMP";
            signatureCapture.Attributes.Append(attribute);
            //  Append the signatureCapture node
            request.AppendChild(signatureCapture);
            return document;
        }

        /// <summary>
        /// Builds a Receipt that expects one signature in BMP format, with one ReceiptLine per
        /// input string held in its text attribute. For example, {"Total", "Thanks"} yields two
        /// lines, and an empty array yields an empty ReceiptLineList. The worker calls this only
        /// with a non-null array.
        /// </summary>
        private XmlDocument CreateReceiptRequest(string[] displayText)
        {
            XmlDocument document;
            XmlNode request = null;
            XmlElement receipt = null;
            XmlElement receiptLines = null;
            XmlElement receiptLine = null;
            XmlAttribute signatureCount;
            XmlAttribute format;
            XmlAttribute text;

            document = CreateGeneralRequest();
            request = document.SelectSingleNode("Transaction/Input/Requests/Request");
            request.Attributes["reqTypCd"].Value =
                Convert.ToInt32(RequestTypeCode.Receipt).ToString();

            signatureCount = document.CreateAttribute("signatureCount");
            signatureCount.Value = "1";
            receipt = document.CreateElement("Receipt");
            receipt.Attributes.Append(signatureCount);
            format = document.CreateAttribute("imageFormat");
            format.Value = "BMP";
            receipt.Attributes.Append(format);

            receiptLines = document.CreateElement("ReceiptLineList");

            for (int index = 0; index <= displayText.Length - 1; index++)
            {
                text = document.CreateAttribute("text");
                text.Value = displayText[index];
                receiptLine = document.CreateElement("ReceiptLine");
                receiptLine.Attributes.Append(text);
                receiptLines.AppendChild(receiptLine);
            }

            receipt.AppendChild(receiptLines);

            request.AppendChild(receipt);

            return document;
        }

        /// <summary>
        /// Sets reqTypCd to 77700 with an empty Cancel element. Because fresh GUIDs are generated,
        /// the request carries no reference to the pending request's reqNbr.
        /// </summary>
        private XmlDocument CreateCancelRequest()
        {
            XmlDocument document;
            XmlNode request = null;
            XmlElement cancel = null;

            document = CreateGeneralRequest();
            request = document.SelectSingleNode("Transaction/Input/Requests/Request");
            request.Attributes["reqTypCd"].Value =
                Convert.ToInt32(RequestTypeCode.Cancel).ToString();

            cancel = document.CreateElement("Cancel");
            request.AppendChild(cancel);
            return document;
        }

        /// <summary>
        /// Reads the first Transaction/Output/Responses/Response node's reqTypCd, successYN and
        /// reqNbr attributes, plus ErrorNbr and ErrorMsg from its first Errors/Error child. LoadXml
        /// throws on malformed text. The parsed struct is logged as JSON.
        /// </summary>
        private VerifastSignatureSystem.GeneralResponse ParseGeneralResponse(string response)
        {
            XmlDocument document;
            XmlNode responseNode;
            XmlNode errorNode;
            GeneralResponse generalResponse;
            JavaScriptSerializer serializer;
            string json;

            document = new XmlDocument();
            document.LoadXml(response);

            responseNode = document.SelectSingleNode("Transaction/Output/Responses/Response");
            generalResponse = new GeneralResponse
            {
                RequestTypeCode = responseNode.Attributes["reqTypCd"].Value,
                Success = responseNode.Attributes["successYN"].Value,
                RequestNumber = responseNode.Attributes["reqNbr"].Value
            };

            errorNode = responseNode.SelectSingleNode("Errors/Error");
            if (errorNode != null)
            {
                generalResponse.ErrorNumber = errorNode.SelectSingleNode("ErrorNbr").InnerText;
                generalResponse.ErrorMessage = errorNode.SelectSingleNode("ErrorMsg").InnerText;
            }

            serializer = new JavaScriptSerializer();
            json = serializer.Serialize(generalResponse);

            WriteToLog((int)LogLevel.Diagnostic, "Parsed XML: " + json);

            return generalResponse;
        }

        /// <summary>
        /// Prefers a Receipt element and falls back to SignatureCapture, matching the two request
        /// kinds the worker sends. It returns that element's fileName attribute, or an empty string
        /// when neither element exists.
        /// </summary>
        private string GetSignatureCaptureFileName(string response)
        {
            XmlDocument document;
            XmlNode signatureCaptureNode = null;

            document = new XmlDocument();
            document.LoadXml(response);
            signatureCaptureNode = document.SelectSingleNode("Transaction/Output/Responses/Response/Receipt");
            if (signatureCaptureNode == null)
            {
                signatureCaptureNode = document.SelectSingleNode("Transaction/Output/Responses/Response/SignatureCapture");
            }
            if (signatureCaptureNode != null)
            {
                return signatureCaptureNode.Attributes["fileName"].Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Disposing the XmlTextWriter flushes it before the StringWriter is read. Without that,
        /// the returned text could be incomplete.
        /// </summary>
        private string XmlDocumentToString(XmlDocument document)
        {
            using (StringWriter sw = new StringWriter())
            {
                using (XmlTextWriter xw = new XmlTextWriter(sw))
                {
                    document.WriteTo(xw);
                }

                return sw.ToString();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it touches no UI. An exception from SendMessage ends up
        /// in e.Error. Whatever SendMessage returns becomes e.Result, which the completion handler
        /// reads as the reply string.
        /// </summary>
        private void RequestBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;
            string[] displayText = (string[])((object[])e.Argument)[0];
            string message = "";

            if (displayText == null)
            {
                message = XmlDocumentToString(CreateSignatureRequest());
            }
            else
            {
                message = XmlDocumentToString(CreateReceiptRequest(displayText));
            }

            WriteToLog((int)LogLevel.Diagnostic, string.Format("Sending message: {0:X8}{1} to {2}:{3}", message.Length, message, mHostName, mPort));

            // The frame is the character count as eight uppercase hex digits, then the XML; a
            // 300-character message is sent as "0000012C" followed by the text.
            e.Result = TcpClient.SendMessage(mHostName, mPort, string.Format("{0}{1}", message.Length.ToString("X8"), message));

            // Checked only after the send returns, so a cancel cannot interrupt the wait but does
            // cause the reply to be ignored.
            if (bw.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        private void RequestBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context that started it, which is
        /// why the picture box is updated here rather than in DoWork. Errors are checked first,
        /// then cancellation, then the reply. Success requires successYN to be exactly "Y".
        /// </summary>
        private void RequestBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string response = "";

            GeneralResponse generalResponse = new GeneralResponse();

            DoneAcquiringEventArgs eventArguments = new DoneAcquiringEventArgs();

            if (e.Error != null)
            {
                eventArguments.Success = false;
                eventArguments.ErrorMessage = e.Error.Message;
            }
            else if (e.Cancelled)
            {
                eventArguments.Success = false;
                eventArguments.ErrorMessage = "Acquisition cancelled";
            }
            else
            {
                response = (string)e.Result;
                WriteToLog((int)LogLevel.Diagnostic, "Received message: " + response);
                if (string.IsNullOrEmpty(response))
                {
                    eventArguments.Success = false;
                    eventArguments.ErrorMessage = "Signature system did not respond";
                }
                else
                {
                    generalResponse = ParseGeneralResponse(response);
                    if (generalResponse.Success == "Y")
                    {
                        eventArguments.Success = true;
                        mSignatureCaptureFileName = GetSignatureCaptureFileName(response);
                        // Storing the request number makes SignatureData non-empty, which stops
                        // CancelAcquisition from sending a cancel message.
                        mSignatureData = generalResponse.RequestNumber;
                        WriteToLog((int)LogLevel.Diagnostic, "Signature file: " + mSignatureCaptureFileName + ", " );
                        if (System.IO.File.Exists(mSignatureCaptureFileName))
                        {
                            // The old image is disposed before it is replaced; Image.FromFile
                            // keeps the file open for the image's lifetime.
                            Parent.SignaturePictureBox.Image?.Dispose();
                            Parent.SignaturePictureBox.Image = Image.FromFile(mSignatureCaptureFileName);
                        }
                        else
                        {
                            WriteToLog((int)LogLevel.Error, "Signature image file was not found");
                            Parent.SignaturePictureBox.Image?.Dispose();
                            Parent.SignaturePictureBox.Image = null;
                            // Clearing both fields makes IsSignatureValid false and
                            // GetSignatureImage throw.
                            mSignatureCaptureFileName = string.Empty;
                            mSignatureData = string.Empty;
                        }
                    }
                    else
                    {
                        eventArguments.Success = false;
                        eventArguments.ErrorNumber = generalResponse.ErrorNumber;
                        eventArguments.ErrorMessage = generalResponse.ErrorMessage;
                    }
                }
            }
            // Every failure path clears the picture box and logs the error. ErrorNumber is set
            // only from a pad error reply, so it is empty in the log for transport errors and for
            // cancellation.
            if (!eventArguments.Success)
            {
                Parent.SignaturePictureBox.Image?.Dispose();
                Parent.SignaturePictureBox.Image = null;
                WriteToLog((int)LogLevel.Error, string.Format("Verifast acquisition failed ({0}): {1}", eventArguments.ErrorNumber, eventArguments.ErrorMessage));
            }
            // Raised on every completion path, including cancel and failure, so listeners always
            // learn that the acquisition ended.
            if (DoneAcquiring != null)
            {
                DoneAcquiring(this, eventArguments);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Logging is optional: when Log is unset, messages are dropped.
        /// </summary>
        private void WriteToLog(int level, string message)
        {
            if (Log != null)
            {
                Log.Write(level, message);
            }
        }

        #endregion

    }
}
