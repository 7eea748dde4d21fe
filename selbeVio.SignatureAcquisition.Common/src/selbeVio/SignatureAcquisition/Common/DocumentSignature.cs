/*
 * Converts a TIFF receipt into a one-page PDF and embeds a list of signature areas in it as a
 * binary-serialized file attachment, after re-encrypting Topaz signature strings with a key built
 * from the PDF's page images. ConvertReceipt saves the PDF, encrypts against the in-memory
 * document, then reopens the saved file to add the attachment. The public stream overload of
 * AttachSignatures does the same in memory. GetSignatureData reads the first attachment back
 * through a binder that limits which types may be deserialized. Progress messages go out through
 * the static LogWritten event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using O2S.Components.PDF4NET;
using O2S.Components.PDF4NET.Content;
using O2S.Components.PDF4NET.Graphics;
using Topaz;

namespace selbeVio.SignatureAcquisition.Common
{
    /// <summary>
    /// BinaryFormatter needs this attribute, and it stores the private fields by name, so renaming
    /// a field stops existing attachments from deserializing.
    /// </summary>
    [Serializable]
    public class DocumentSignatureArea
    {
        private int mPageNumber;
        /// <summary>
        /// EncryptSignatures overwrites this in place with the encrypted string, so the same object
        /// holds plain or encrypted data depending on when it is read.
        /// </summary>
        private string mSignatureData;
        private Rectangle mLocation;
        private SystemType mSignatureSystemType;

        public int PageNumber
        {
            get
            {
                return mPageNumber;
            }
            set
            {
                mPageNumber = value;
            }
        }
        public string SignatureData
        {
            get
            {
                return mSignatureData;
            }
            set
            {
                mSignatureData = value;
            }
        }
        public Rectangle Location
        {
            get
            {
                return mLocation;
            }
            set
            {
                mLocation = value;
            }
        }
        public SystemType SignatureSystemType
        {
            get
            {
                return mSignatureSystemType;
            }
            set
            {
                mSignatureSystemType = value;
            }
        }

        public DocumentSignatureArea() { }

        public DocumentSignatureArea(int areaPageNumber, string areaSignatureData, Rectangle areaLocation, SystemType areaType)
        {
            PageNumber = areaPageNumber;
            SignatureData = areaSignatureData;
            Location = areaLocation;
            SignatureSystemType = areaType;
        }
    }

    public class PDFTools
    {
        public delegate void LogWrittenEventHandler(int level, string message);

        /// <summary>
        /// The event is static, so a handler stays subscribed across every call until it is
        /// removed. Level 2 marks method entry and exit, and level 3 marks detail steps.
        /// </summary>
        static event LogWrittenEventHandler LogWrittenEvent;
        public static event LogWrittenEventHandler LogWritten
        {
            add
            {
                LogWrittenEvent += value;
            }
            remove
            {
                LogWrittenEvent -= value;
            }
        }

        public static void ConvertReceipt(string sourceTifPath, string destinationPdfPath, List<DocumentSignatureArea> signatures)
        {
            WriteToLog(2, "Enter TifToPdf()");
            WriteToLog(3, "Source: " + sourceTifPath + ", destination: " + destinationPdfPath);
            PDFFixedDocument doc = new PDFFixedDocument();

            // create a PDFImage object
            PDFImage pdfImage = new PDFImage(sourceTifPath, 0);

            // add a page
            PDFPage page = doc.Pages.Add();

            // convert tifs horizontal and vertical resolution to 72 dpi
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(sourceTifPath))
            {
                // Scaling converts pixels to 72-per-inch points so the page keeps the image's
                // physical size. For example, 1700 px at 200 dpi gives 1700 × 72 / 200 = 612
                // points, which is 8.5 inches.
                page.Width = bmp.Width * (72f / bmp.HorizontalResolution);
                page.Height = bmp.Height * (72f / bmp.VerticalResolution);
                page.Canvas.DrawImage(pdfImage, 0, 0, page.Width, page.Height);
            }

            // save the PDF document
            WriteToLog(3, "Saving pdf to " + destinationPdfPath);
            // The file must exist before the private AttachSignatures overload runs, because that
            // overload skips a missing path and then reopens the PDF from disk.
            doc.Save(destinationPdfPath);

            // attach signatures
            if (signatures != null)
            {
                // The hash comes from the in-memory document, which holds the same image as the
                // saved file. The list is encrypted in place, so the attachment receives the
                // encrypted strings.
                EncryptSignatures(signatures, doc);
                AttachSignatures(destinationPdfPath, signatures);
            }
            WriteToLog(2, "Exit TifToPdf()");
        }

        /// <summary>
        /// The returned stream is not rewound. In the no-signature branch, CopyTo leaves its
        /// position at the end, and the copy starts from source's current position.
        /// </summary>
        public static MemoryStream AttachSignatures(Stream source, List<DocumentSignatureArea> signatures)
        {
            WriteToLog(2, "Enter AttachSignatures()");
            var modifiedPdfStream = new MemoryStream();

            // Attach to input stream
            if (signatures?.Count > 0)
            {
                var pdfDoc = new PDFFixedDocument(source);

                // Encrypt signatures
                WriteToLog(3, "Encrypting signatures...");
                // This changes the caller's DocumentSignatureArea objects, not copies of them.
                EncryptSignatures(signatures, pdfDoc);

                // Serialize signature object
                WriteToLog(3, "Serializing signatures...");
                byte[] serializedSignaturesData = null;
                using (var ms = new MemoryStream())
                {
                    var formater = new BinaryFormatter();
                    formater.Serialize(ms, signatures);
                    serializedSignaturesData = ms.ToArray();
                    ms.Close();
                }

                // Attach data
                WriteToLog(3, "Attaching file...");
                var attachment = new PDFDocumentFileAttachment();
                attachment.Payload = serializedSignaturesData;
                attachment.FileName = "Signatures.bsx";
                attachment.Description = "SignatureData";
                attachment.MimeType = "application/bin";

                // Save the PDF document
                pdfDoc.DisplayMode = PDFDisplayMode.ShowAttachments;
                pdfDoc.FileAttachments.Add(attachment);
                WriteToLog(3, "Saving pdf...");
                pdfDoc.Save(modifiedPdfStream);
            }
            else
            {
                WriteToLog(3, "Document doesn't have signatures");
                source.CopyTo(modifiedPdfStream);
            }

            WriteToLog(2, "Exit AttachSignatures()");
            return modifiedPdfStream;
        }

        /// <summary>
        /// Nothing happens if the PDF file is missing or the list is null or empty.
        /// </summary>
        private static void AttachSignatures(string pdfPath, List<DocumentSignatureArea> signatures)
        {
            var formatter = new BinaryFormatter();
            // The temp file's name becomes the attachment's FileName through AttachFile; the file is
            // in a folder of its own, so conversions running at the same time do not share it.
            var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Signatures.bsx");
            
            WriteToLog(2, "Enter AttachFile()");
            if (File.Exists(pdfPath) && signatures != null && signatures.Count > 0)
            {
                // Serialize signature object
                WriteToLog(3, "Serializing signatures...");
                Directory.CreateDirectory(Path.GetDirectoryName(tempPath));
                using (var fileStream = new FileStream(tempPath, FileMode.Create))
                {
                    formatter.Serialize(fileStream, signatures);
                    fileStream.Close();
                }

                // Attach serialized Signature data to pdf
                AttachFile(pdfPath, tempPath, "application/bin", "SignatureData");

                // Delete temp file
                try
                {
                    // The whole random folder is removed. A failure here is only logged, so the
                    // attachment is kept even if cleanup fails.
                    Directory.Delete(Path.GetDirectoryName(tempPath), true);
                }
                catch (Exception ex)
                {
                    WriteToLog(3, string.Format("Can't delete temp file: {0}", ex.Message));
                }
            }
            WriteToLog(2, "Exit AttachFile()");
        }

        /// <summary>
        /// The PDF is loaded from pdfPath and saved back over the same path. The attachment's name
        /// is the last part of attachmentPath.
        /// </summary>
        private static void AttachFile(string pdfPath, string attachmentPath, string mimeType, string description)
        {
            WriteToLog(2, "Enter AttachFile()");

            var doc = new PDFFixedDocument(pdfPath);

            // Attach data from file
            PDFDocumentFileAttachment attachment = new PDFDocumentFileAttachment();
            attachment.Payload = File.ReadAllBytes(attachmentPath);
            attachment.FileName = Path.GetFileName(attachmentPath);
            attachment.Description = description;
            attachment.MimeType = mimeType;

            // Save the PDF document
            doc.DisplayMode = PDFDisplayMode.ShowAttachments;
            doc.FileAttachments.Add(attachment);
            WriteToLog(3, "Saving pdf...");
            doc.Save(pdfPath, true);

            WriteToLog(2, "Exit AttachFile()");
        }

        /// <summary>
        /// Returns null when the PDF has no attachments. Only the first attachment is read, so any
        /// other file attached ahead of the signatures would be deserialized instead.
        /// </summary>
        public static List<DocumentSignatureArea> GetSignatureData(string pdfPath)
        {
            WriteToLog(2, "Enter GetSignatureData()");
            List<DocumentSignatureArea> data = null;

            var doc = new PDFFixedDocument(pdfPath);
            if (doc.FileAttachments.Count > 0)
            {
                // Get the 1st attachment
                PDFDocumentFileAttachment attachment = doc.FileAttachments[0];

                // Deserialize data
                var formatter = new BinaryFormatter();
                // The binder rejects any serialized type outside its list, so an unexpected
                // payload throws SerializationException rather than building other objects.
                formatter.Binder = new SignatureDataBinder();
                using (MemoryStream ms = new MemoryStream(attachment.Payload))
                {
                    // The cast throws if the payload's root object is not a
                    // List<DocumentSignatureArea>.
                    data = (List<DocumentSignatureArea>)formatter.Deserialize(ms);
                    ms.Close();
                }
            }

            WriteToLog(2, "Exit GetSignatureData()");
            return data;
        }

        /// <summary>
        /// Only Topaz entries with non-empty data are changed. The string is loaded with mode 0,
        /// keyed with the page-image hash, and read back after mode 2 is set. If nothing loads,
        /// EncryptBiometricSignature retries by first loading it with mode 1. If both fail, the
        /// method throws, and entries processed before that remain encrypted. The hash is computed
        /// once, before the loop, so every entry gets the same key.
        /// </summary>
        public static void EncryptSignatures(List<DocumentSignatureArea> signatures, O2S.Components.PDF4NET.PDFFixedDocument pdfDocument)
        {
            SigPlusNET sigPlus = new SigPlusNET();
            string md5Hash = GetPdfImageHash(pdfDocument);
            string encryptedData;
            foreach (DocumentSignatureArea sigArea in signatures)
            {
                if (sigArea.SignatureSystemType == SystemType.TopazSignatureSystem && !string.IsNullOrEmpty(sigArea.SignatureData))
                {
                    sigPlus.ClearTablet();
                    sigPlus.SetEncryptionMode(0);
                    sigPlus.SetSigString(sigArea.SignatureData);
                    sigPlus.AutoKeyStart();
                    sigPlus.SetAutoKeyData(md5Hash);
                    sigPlus.AutoKeyFinish();
                    sigPlus.SetEncryptionMode(2);

                    // A point count of zero means the string did not load under mode 0, so the
                    // mode 1 path is tried next.
                    if (sigPlus.NumberOfTabletPoints() > 0)
                    {
                        sigArea.SignatureData = sigPlus.GetSigString();
                    }
                    else if (!string.IsNullOrEmpty(encryptedData = EncryptBiometricSignature(sigArea.SignatureData, md5Hash)))
                    {
                        sigArea.SignatureData = encryptedData;
                    }
                    else
                    {
                        sigPlus.Dispose();
                        throw new Exception("Invalid signature loaded during encryption");
                    }
                }
            }
            // clean up
            sigPlus.Dispose();
            sigPlus = null;
        }

        /// <summary>
        /// Uses its own SigPlusNET instance. It returns string.Empty on failure, which the caller
        /// treats as failure.
        /// </summary>
        private static string EncryptBiometricSignature(string signatureString, string md5Hash)
        {
            SigPlusNET sigPlus = new SigPlusNET();
            string encryptedData = string.Empty;

            WriteToLog(2, "Trying to encrypt a biometric signature");
            // Load in the signature, (remember it is encrypted)
            sigPlus.SetEncryptionMode(1);
            sigPlus.SetSigString(signatureString);
            sigPlus.SetEncryptionMode(0);
            sigPlus.AutoKeyStart();
            sigPlus.SetAutoKeyData(md5Hash);
            sigPlus.AutoKeyFinish();
            sigPlus.SetEncryptionMode(2);

            // Save the encrypted signature
            if (sigPlus.NumberOfTabletPoints() > 0)
            {
                WriteToLog(3, "Encryption was successful");
                encryptedData = sigPlus.GetSigString();
            }
            else
            {
                WriteToLog(3, "Encryption failed");
            }

            // clean up
            sigPlus.Dispose();
            sigPlus = null;
            return encryptedData;
        }

        /// <summary>
        /// Builds one MD5 Base64 string per page that has an extractable image, then joins them in
        /// page order. Each 16-byte digest becomes 24 characters, so two pages with images give 48
        /// characters. Pages whose extraction throws or finds nothing add no text.
        /// </summary>
        public static string GetPdfImageHash(PDFFixedDocument pdfDoc)
        {
            var hashBuilder = new System.Text.StringBuilder();
            foreach (PDFPage page in pdfDoc.Pages)
            {
                PDFContentExtractor extractor = new PDFContentExtractor(page);
                PDFVisualImageCollection visualImages = null;

                try
                {
                    visualImages = extractor.ExtractImages(true);
                }
                catch { }

                if (visualImages != null && visualImages.Count() > 0)
                {
                    // The current pick is kept unless the next image is at least as tall and at
                    // least as wide, so the result depends on order. For example, 100×50 followed
                    // by 80×200 keeps 100×50, because 80 is less than 100.
                    var visualImage = visualImages.Aggregate((image, next) => 
                        next.Height >= image.Height && next.Width >= image.Width
                            ? next
                            : image);

                    WriteToLog(3, string.Format("Hashing with image: width: {0}, height: {1}", visualImage.Width, visualImage.Height));
                    using (var stream = new MemoryStream())
                    {
                        // The image is re-encoded as TIFF before hashing, and the stream is
                        // rewound so ComputeHash reads from the start.
                        visualImage.Save(stream, PDFVisualImageSaveFormat.Tiff);
                        stream.Position = 0;
                        hashBuilder.Append(GetImageHash(stream));
                    }
                }
            }

            return hashBuilder.ToString();
        }

        /// <summary>
        /// ComputeHash reads from the stream's current position to its end.
        /// </summary>
        private static string GetImageHash(Stream imageBytes)
        {
            var cryptoServiceProvider = new System.Security.Cryptography.MD5CryptoServiceProvider();
            return Convert.ToBase64String(cryptoServiceProvider.ComputeHash(imageBytes));
        }

        /// <summary>
        /// Without subscribers, messages are dropped. With subscribers, the handlers run
        /// synchronously on the caller's thread.
        /// </summary>
        private static void WriteToLog(int level, string message)
        {
            if (LogWrittenEvent != null)
            {
                LogWrittenEvent(level, message);
            }
        }

        private sealed class SignatureDataBinder : SerializationBinder
        {
            private static readonly Type[] AllowedTypes =
            {
                typeof(List<DocumentSignatureArea>),
                typeof(DocumentSignatureArea),
                typeof(DocumentSignatureArea[]),
                typeof(Rectangle),
                typeof(SystemType)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, a name that cannot be resolved yields null, which then
                // falls through to the SerializationException.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                // Primitives and string are allowed in addition to the listed types, because the
                // list and Rectangle contain such fields.
                if (type != null && (type.IsPrimitive || type == typeof(string) || Array.IndexOf(AllowedTypes, type) >= 0))
                {
                    return type;
                }
                throw new SerializationException("Unexpected type in signature data: " + typeName);
            }
        }
    }
}
