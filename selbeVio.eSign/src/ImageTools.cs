/*
 * Converts images and PDFs for a signing package and draws signatures onto them. It turns bitmaps
 * into PNG bytes and back, resamples Atalasoft images to a new DPI, copies chosen TIFF frames to a
 * new file, and turns TIFF frames into PDF pages that are merged before or after an existing PDF.
 * OverlayPageSignatures renders one package page to a bitmap and paints its signed signature
 * images and dates on it. OverlayAndAttachSignatures first runs OverlaySignatures, which builds a
 * new PDF from chosen package pages with signatures drawn in points. It then passes the collected
 * DocumentSignatureArea list to AttachSignatures, which hands the list and that same PDF stream to
 * PDFTools. Package page numbers are 1-based, while page indexes passed to the PDF calls are
 * 0-based.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.Codec.Tiff;
using O2S.Components.PDF4NET;
using O2S.Components.PDF4NET.Graphics;
using O2S.Components.PDF4NET.Core;
using O2S.Components.PDF4NET.Utilities;
using selbeVio.Common.Utilities;
using selbeVio.Common.ImageProcessing;
using selbeVio.Common.Models;
using selbeVio.Common.FormLibrary;
using selbeVio.Common.FormLibrary.Enumerations;
using selbeVio.SignatureAcquisition.Common;

namespace selbeVio.eSign
{
    public class ImageTools
    {
        /// <summary>
        /// Always encodes the image as PNG, whatever format it came from; a null image gives null,
        /// not an empty array.
        /// </summary>
        public static Byte[] BitmapToBytes(Image img)
        {
            Byte[] returnBytes = null;

            if (img != null)
            {
                using (var ms = new MemoryStream())
                {
                    img.Save(ms, ImageFormat.Png);
                    returnBytes = ms.ToArray();
                    ms.Close();
                }
            }

            return returnBytes;
        }


        /// <summary>
        /// Null and zero-length input both give null; otherwise the caller owns the returned bitmap
        /// and must dispose it.
        /// </summary>
        public static Bitmap BytesToBitmap(Byte[] imageBytes)
        {
            Bitmap returnBitmap = null;

            if ((imageBytes != null) && (imageBytes.Length != 0))
            {
                // GDI+ reads the stream for as long as the bitmap lives, so the stream is left open.
                returnBitmap = (Bitmap)Image.FromStream(new MemoryStream(imageBytes));
            }
            return returnBitmap;
        }


        /// <summary>
        /// Scales the pixel size by the ratio of target DPI to current DPI, so the physical size
        /// stays the same. For example, 200x100 pixels at 100 DPI resampled to 300 DPI gives a
        /// scale of 3 and 600x300 pixels.
        /// </summary>
        public static Atalasoft.Imaging.AtalaImage ChangeResolution(int X, int Y, Atalasoft.Imaging.AtalaImage myAtalaImage)
        {
            Dpi targetResolution = new Dpi(X, Y, ResolutionUnit.PixelsPerInch);
            float scaleX = (float)targetResolution.X / (float)myAtalaImage.Resolution.X;
            float scaleY = (float)targetResolution.Y / (float)myAtalaImage.Resolution.Y;

            PointF scaleFactor = new PointF(scaleX, scaleY);
            SizeF scaledImageSize = new SizeF(scaleFactor.X * myAtalaImage.Width, scaleFactor.Y * myAtalaImage.Height);

            // SizeF.ToSize truncates, so fractional scaled sizes lose their fraction (e.g. 333.6
            // becomes 333).
            ResampleCommand resample = new ResampleCommand(scaledImageSize.ToSize());

            // Create a copy of the image with the new resolution
            Atalasoft.Imaging.AtalaImage imageReRes = resample.Apply(myAtalaImage).Image;
            // Resampling sets the pixel count; the resolution tag is then set explicitly to the
            // target so the new image reports the requested DPI.
            imageReRes.Resolution = targetResolution;

            return imageReRes;
        }


        /// <summary>
        /// Page numbers are 1-based and frames are written in the order given, so listing a page
        /// twice copies that frame twice and a list like {3,1} reverses their order.
        /// </summary>
        public static void ExtractPages(string sourceFileName, string targetFileName, List<int> pages)
        {
            int newIndex = 0;
            FileStream fileStream = null;
            TiffFile sourcePages = new TiffFile();
            TiffFile extractedPages = new TiffFile();

            Log.WriteEntry(LogLevels.logFULLDEBUG, "Enter ExtractPages()");

            using (fileStream = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read))
            {
                sourcePages.Read(fileStream);
                foreach (int pageNumber in pages)
                {
                    // Subtracting one maps the 1-based page number onto the 0-based frame list;
                    // newIndex keeps the extracted frames in list order.
                    extractedPages.Images.Insert(newIndex, sourcePages.Images[pageNumber - 1]);
                    newIndex++;
                    Log.WriteEntry(LogLevels.logDEBUG, "Page " + pageNumber.ToString());
                }
                // Saving inside the using block keeps the source stream open while the copied
                // frames are written out.
                extractedPages.Save(targetFileName);
            }

            Log.WriteEntry(LogLevels.logFULLDEBUG, "Exit ExtractPages()");
        }


        /// <summary>
        /// The stream is parsed as a whole PDF document just to read its page count.
        /// </summary>
        public static int GetPdfPageCount(Stream pdfStream)
        {
            PDFFixedDocument doc = new PDFFixedDocument(pdfStream);

            return doc.Pages.Count;
        }
        
        /// <summary>
        /// Converts every frame of a TIF into a page of a new PDF.
        /// </summary>
        /// <param name="sourceTifStream"></param>
        /// <param name="destinationPdfStream"></param>
        public static void TiffToPdf(Stream sourceTifStream
                                     , Stream destinationPdfStream
                                     , Action<Bitmap> pageConvertedDelegate = null)
        {
            Log.WriteEntry(LogLevels.logFULLDEBUG, "Enter TifToPdf()");
        
            // Convert to PDF (O2S.Components.PDF4NET.dll)
            PDFFixedDocument pdf = new PDFFixedDocument();
        
            using (Bitmap tiffImage = new Bitmap(sourceTifStream))
            {
                // The first frame dimension of a multi-page TIF is its page dimension; the frame
                // count and frame selection below both use it.
                FrameDimension pageDimension = new FrameDimension(tiffImage.FrameDimensionsList[0]);
                int frameCount = tiffImage.GetFrameCount(pageDimension);
                Log.WriteEntry(LogLevels.logDEBUG, $"Frame count = {frameCount}");
                for (int frameNumber = 0; frameNumber < frameCount; frameNumber++)
                {
                    Log.WriteEntry(LogLevels.logDEBUG, $"Converting frame {frameNumber}");
                    // Selecting the frame changes which frame's size and resolution the Bitmap
                    // reports, so each page gets its own size.
                    tiffImage.SelectActiveFrame(pageDimension, frameNumber);
        
                    // Add a new blank page
                    PDFPage newPage = pdf.Pages.Add();
        
                    // Get page image in palette format
                    PDFImage newImage = new PDFImage(tiffImage, frameNumber);
        
                    // Convert pixels to 1/72 inch
                    float xScale = 72f / tiffImage.HorizontalResolution;
                    // PDF units are points (1/72 inch). For example, a 1700x2200 frame at 200 DPI
                    // gives scales of 0.36 and a 612x792-point page, i.e. 8.5x11 inches.
                    float yScale = 72f / tiffImage.VerticalResolution;                    
                    newPage.Height = tiffImage.Height * yScale;
                    newPage.Width = tiffImage.Width * xScale;                    
        
                    // Draw image
                    newPage.Canvas.DrawImage(newImage,
                                             0.0, 0.0,
                                             newPage.Width,
                                             newPage.Height);

                    // The callback receives the same Bitmap instance with the current frame
                    // selected; it is disposed when the loop ends, so the callback must not keep
                    // it.
                    if (pageConvertedDelegate != null)
                    {
                        // Give caller the original bitmap
                        pageConvertedDelegate(tiffImage);
                    }

                }
            }
        
            // Save document
            pdf.Save(destinationPdfStream);

            Log.WriteEntry(LogLevels.logFULLDEBUG, "Exit TiffToPdf()");
        }

        /// <summary>
        /// Merge the source PDF with the destination PDF.
        /// </summary>
        public static int MergePdfs(Stream sourceStream, Stream destinationStream, bool prePend)
        {
            // The source pages go before the destination pages when prePend is true and after them
            // otherwise; the merged result replaces the destination stream's content.
            Log.WriteEntry(LogLevels.logFULLDEBUG, "Enter MergePdfs()");

            Stream[] streamsToMerge = new Stream[2];
            
            if (prePend)
            {
                streamsToMerge[0] = sourceStream;
                streamsToMerge[1] = destinationStream;
            }
            else
            {
                streamsToMerge[0] = destinationStream;
                streamsToMerge[1] = sourceStream;
            }

            using (MemoryStream tempPdfStream = new MemoryStream())
            {
                // Merge both PDFs
                PDFMerger.MergeFiles(tempPdfStream, streamsToMerge);

                // Copy result to destination
                tempPdfStream.Position = 0;
                // The destination is rewound so the merged PDF is written from its start, over the
                // original bytes.
                destinationStream.Position = 0;
                tempPdfStream.WriteTo(destinationStream);
                tempPdfStream.Close();
            }
            
            // Traced numbers: prepending a 3-page source returns 3. Appending a 2-page source to a
            // 5-page PDF counts the merged destination (7 pages) and returns 7 - 1 = 6.
            int newPageNumber;
            if (prePend)
            {
                newPageNumber = GetPdfPageCount(sourceStream);
            }
            else // Appending
            {
                newPageNumber = GetPdfPageCount(destinationStream) - 1;
            }

            Log.WriteEntry(LogLevels.logFULLDEBUG, "Exit MergePdfs()");

            return newPageNumber;
        }


        /// <summary>
        /// Puts the TIF pages into the destination PDF
        /// </summary>
        /// <param name="tifStream"></param>
        /// <param name="pdfStream"></param>
        /// <param name="prePend"></param>
        public static int MergeTifToPdf(Stream tifStream
                                        , Stream pdfStream
                                        , bool prePend)
        {
            // The whole TIF is converted to a temporary in-memory PDF first, so that MergePdfs can
            // treat it like any other source PDF.
            int insertPage = 0;

            // Convert TIF to PDF
            using (MemoryStream tiffPdfStream = new MemoryStream())
            {                
                TiffToPdf(tifStream, tiffPdfStream, null);
                // The returned number is whatever MergePdfs computes for this merge.
                insertPage = MergePdfs(tiffPdfStream, pdfStream, prePend);
                tiffPdfStream.Close();
            }
            return insertPage;
        }

        /// <summary>
        /// Add signatures to page images
        /// </summary>
        public static Bitmap OverlayPageSignatures(Package package, int pageNumber)
        {
            // Renders the given 1-based package page and paints every signed area that has image
            // bytes; pages with none come back as the plain rendering.
            Log.WriteEntry(LogLevels.logFULLDEBUG, "Enter OverlayPageSignatures()");
            Bitmap pageBitmap = null;
            List<PageSignature> signatures = new List<PageSignature>();

            // The package file is opened read-only with shared read access, and only for as long
            // as the page is rendered.
            using (SafeFileStream packageStream = package.GetPackageStream(FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                pageBitmap = PdfConverter.GetPdfPageImage(packageStream.UnderlyingStream, (pageNumber - 1));
            }

            // Get all the signed signatures
            foreach (PageSignature signatureArea in package.Pages[pageNumber].SignatureAreas)
            {
                // Only areas marked Signed that also carry image bytes are drawn; unsigned areas
                // and empty images are skipped.
                if (signatureArea.SignedStatus == PageSignature.SignedStatusEnum.Signed && (signatureArea.ImageBytes.Length > 0))
                {
                    signatures.Add(signatureArea);
                }
            }

            if (signatures.Count == 0)
            {
                Log.WriteEntry(LogLevels.logDEBUG, $"Page {pageNumber} does not have signed areas. Returning original image.");
                // The rendered bitmap itself is returned here, so the caller owns it and must
                // dispose it.
                return pageBitmap;
            }
            
            // Overlay images
            Bitmap newPageBitmap = new Bitmap(pageBitmap.Width, pageBitmap.Height);
            // The rendered page is painted first onto a same-size blank bitmap, so the signatures
            // drawn afterwards lie on top of it.
            using (Graphics graphicsPage = Graphics.FromImage(newPageBitmap))
            {
                Log.WriteEntry(LogLevels.logDEBUG, $"Overlaying {signatures.Count} on page {pageNumber}");

                // Draw signatures
                graphicsPage.DrawImage(pageBitmap, 0, 0, pageBitmap.Width, pageBitmap.Height);
                foreach(PageSignature signature in signatures)
                {
                    using (MemoryStream ms = new MemoryStream(signature.ImageBytes))
                    {
                        using (Image decodedImage = Image.FromStream(ms))
                        using (Bitmap signatureImage = new Bitmap(decodedImage))
                        {
                            // White pixels become transparent, so the page shows through the
                            // signature's background instead of a white box.
                            signatureImage.MakeTransparent(Color.White);
                            // The signature is drawn at the area's top-left corner and its own
                            // pixel size, because area coordinates are page pixels here.
                            graphicsPage.DrawImage(signatureImage, signature.Area.X, signature.Area.Y);

                            // Add the signed date
                            if (signature.ShowDateSigned)
                            {
                                // The page's horizontal DPI picks the starting font size for the
                                // date.
                                ImageTools.DrawSignedDateOnSignature(graphicsPage, signature, (int)pageBitmap.HorizontalResolution);
                            }
                        }
                    }
                }
            }

            if (pageBitmap != null)
            {
                // The original rendering's pixels have been copied into newPageBitmap, so it is
                // released; the caller owns the returned bitmap.
                pageBitmap.Dispose();
            }

            Log.WriteEntry(LogLevels.logFULLDEBUG, "Exit OverlayPageSignatures()");
            return newPageBitmap;
        }


        /// <summary>
        /// Signs PDF and returns signature information
        /// </summary>
        /// <param name="packageStream"></param>
        /// <param name="pages"></param>
        /// <param name="includePages"></param>
        /// <param name="signatures"></param>
        /// <returns></returns>
        public static MemoryStream OverlaySignatures(Stream packageStream
                                                    , ConcurrentDictionary<int, Page> pages
                                                    , List<int> includePages
                                                    , out List<DocumentSignatureArea> signatures)
        {
            // Builds a new PDF from includePages in the given order and draws each signed area on
            // its page. The out list records each signature by its position in the new PDF, not by
            // its package page number. For example, includePages {2,5} makes package page 5 into
            // PDF page 2.
            Log.WriteEntry(LogLevels.logFULLDEBUG, "Enter OverlaySignatures()");

            PDFFile packagePdfFile = new PDFFile(packageStream);
            PDFFixedDocument newPdfDocument = new PDFFixedDocument();
            int pageNumber = 1;

            signatures = new List<DocumentSignatureArea>();

            // Overlay main image with signatures
            foreach (int pageIndex in includePages)
            {
                // ExtractPage takes a 0-based index, while includePages and the pages dictionary
                // use 1-based package numbers.
                PDFPage pdfPage = packagePdfFile.ExtractPage(pageIndex - 1);
                // A package number with no entry in the dictionary makes the ConcurrentDictionary
                // indexer throw KeyNotFoundException.
                Page page = pages[pageIndex];

                // Add extracted page to document
                newPdfDocument.Pages.Add(pdfPage);

                foreach (PageSignature signatureArea in page.SignatureAreas)
                {
                    if (signatureArea.SignedStatus == PageSignature.SignedStatusEnum.Signed && signatureArea.ImageBytes.Length > 0)
                    {
                        // Defer the creation of the XML signature until all signatures have been added to the PDF,
                        // since the PDF page number may not be the same as the Package page number when signatures are
                        // added to different PDF documents due to package modifications. (AttachSignatures)
                        DocumentSignatureArea docSigArea = new DocumentSignatureArea(pageNumber
                                                                                     , signatureArea.SignatureString
                                                                                     , signatureArea.Area
                                                                                     , signatureArea.SignatureSystemType);
                        signatures.Add(docSigArea);
                        DrawSignatureOnPdfPage(page, signatureArea, pdfPage);
                    }
                }
                // The counter advances for every included page, signed or not, so it stays equal
                // to the page's position in newPdfDocument.
                pageNumber++;
            }

            MemoryStream signedMemoryStream = new MemoryStream();

            newPdfDocument.Save(signedMemoryStream);
            // The stream is rewound so callers read the saved PDF from its start; the caller owns
            // it.
            signedMemoryStream.Position = 0;

            Log.WriteEntry(LogLevels.logFULLDEBUG, "Exit OverlaySignatures()");

            return signedMemoryStream;
        }

        /// <summary>
        /// With no signatures, the same stream object is returned unchanged; otherwise a new stream
        /// from PDFTools is returned.
        /// </summary>
        public static MemoryStream AttachSignatures(MemoryStream pdfStream
                                                    , List<DocumentSignatureArea> signatures)
        {
            Log.WriteEntry(LogLevels.logFULLDEBUG, "Enter AttachSignatures()");

            MemoryStream returnStream = null;

            if (signatures.Count > 0)
            {
                Log.WriteEntry(LogLevels.logDEBUG, $"Encrypting and attaching signatures...");
                try
                {
                    // The handler routes PDFTools log messages into Log only for this call. It is
                    // removed in finally so that repeated calls, or a throwing call, do not pile
                    // up handlers on the static event. Removal works with a new delegate instance
                    // because delegates compare equal by target and method.
                    PDFTools.LogWritten += new PDFTools.LogWrittenEventHandler(WriteLog);
                    returnStream = PDFTools.AttachSignatures(pdfStream, signatures);
                }
                finally
                {
                    PDFTools.LogWritten -= new PDFTools.LogWrittenEventHandler(WriteLog);
                }
            }
            else
            {
                Log.WriteEntry(LogLevels.logDEBUG, "Document does not have signatures");
                returnStream = pdfStream;
            }

            Log.WriteEntry(LogLevels.logFULLDEBUG, "Exit AttachSignatures()");

            return returnStream;
        }

        public static byte[] OverlayAndAttachSignatures(Stream packageStream
                                                        , ConcurrentDictionary<int, Page> pages
                                                        , List<int> includePages)
        {
            Log.WriteEntry(LogLevels.logFULLDEBUG, "Enter OverlayAndAttachSignatures()");

            // The array stays empty only if an exception is thrown before ToArray.
            byte[] returnArray = new byte[0];
            List<DocumentSignatureArea> signatures = null;
            using (MemoryStream signedMemoryStream = OverlaySignatures(packageStream,
                                                                       pages,
                                                                       includePages,
                                                                       out signatures))
            {

                // When there are no signatures, AttachSignatures returns signedMemoryStream
                // itself, so both using blocks dispose the same MemoryStream. ToArray runs first,
                // and a second Dispose of a MemoryStream has no further effect.
                using (MemoryStream attachedMemoryStream = AttachSignatures(signedMemoryStream, signatures))
                {
                    returnArray = attachedMemoryStream.ToArray();
                }
            }

            Log.WriteEntry(LogLevels.logFULLDEBUG, "Exit OverlayAndAttachSignatures()");
        
            return returnArray;
        }


        /// <summary>
        /// Converts the signature's page-pixel coordinates into PDF points before drawing. Iframe
        /// forms use a fixed 0.72, the same as 100 pixels per inch; other pages use 72/DPI. For
        /// example, at 200 DPI the factor is 0.36, so an area at X=500 lands at 180 points and a
        /// 400-pixel-wide image is drawn 144 points wide.
        /// </summary>
        private static void DrawSignatureOnPdfPage(Page packagePage, PageSignature signature, PDFPage pdfPage)
        {
            double scaleFactor;
            if ((packagePage.Form != null) && (packagePage.Form.formType == FormType.Iframe))
            {
                scaleFactor = 0.72;
            }
            else
            {
                scaleFactor = 72d / packagePage.VerticalResolution;
            }

            using (MemoryStream ms = new MemoryStream(signature.ImageBytes))
            {
                using (Image decodedImage = Image.FromStream(ms))
                using (Bitmap signatureImage = new Bitmap(decodedImage))
                {
                    // The signature image is drawn as-is; unlike the bitmap overlay, white is not
                    // made transparent here.
                    PDFImage pdfSignature = new PDFImage(signatureImage);

                    // Need to convert pixels to points
                    double signatureX = signature.Area.X * scaleFactor;
                    double signatureY = signature.Area.Y * scaleFactor;
                    double width = signatureImage.Width * scaleFactor;
                    double height = signatureImage.Height * scaleFactor;

                    pdfPage.Canvas.DrawImage(pdfSignature,
                                             signatureX, signatureY,
                                             width, height);
                }
            }

            // Add signed date field
            if (signature.ShowDateSigned)
            {
                // Two-digit month, day and year, then a 24-hour hour without a leading zero and
                // two-digit minutes.
                string textToAdd = signature.SignedDate.ToString("MM/dd/yy H:mm");

                // NOTE: Canvas expects Top Left of screen/page to be 0,0
                PDFStringLayoutOptions layoutOptions = new PDFStringLayoutOptions()
                {
                    X = (signature.Area.X + signature.Area.Width) * scaleFactor,
                    Y = (signature.Area.Y + signature.Area.Height) * scaleFactor,
                    HorizontalAlign = PDFStringHorizontalAlign.Right,
                    VerticalAlign = PDFStringVerticalAlign.Bottom
                };


                // Get appearance options/defaults
                PDFStringAppearanceOptions appearanceOptions = new PDFStringAppearanceOptions()
                {
                    Font = new PDFStandardFont(PDFStandardFontFace.Helvetica, 10),
                    Brush = new PDFBrush(new PDFRgbColor())
                };

                // The layout anchor is the area's bottom-right corner in points, and right/bottom
                // alignment makes the text end at that corner, inside the area.
                pdfPage.Canvas.DrawString(textToAdd
                                          , appearanceOptions 
                                          , layoutOptions);
            }
        }


        /// <summary>
        /// Starts at 12 points below 200 DPI, 24 at 300 DPI or more, and 16 in between. It then
        /// shrinks the font one point at a time until the date fits the area's width. For example,
        /// at 300 DPI with a date too wide at 24, it measures again at 23, 22 and so on.
        /// </summary>
        private static void DrawSignedDateOnSignature(Graphics canvas
                                               , PageSignature signatureArea
                                               , int pageResolution)
        {
            int fontSize = 16;
            if (pageResolution < 200)
            {
                fontSize = 12;
            }
            else if (pageResolution >= 300)
            {
                fontSize = 24;
            }

            Font dateFont = new Font("Helvetica", fontSize, FontStyle.Regular);
            string dateString = signatureArea.SignedDate.ToString("MM/dd/yy H:mm");
            SizeF dateStringSize = canvas.MeasureString(dateString, dateFont);
            // The loop also stops at 5 points, so a very narrow area can still get a date wider
            // than itself.
            while ((dateStringSize.Width > signatureArea.Area.Width) &&
                   (fontSize > 5))
            {
                fontSize--;
                dateFont.Dispose();
                dateFont = new Font("Helvetica", fontSize, FontStyle.Regular);
                dateStringSize = canvas.MeasureString(dateString, dateFont);
            }

            int dateOffset = 2;
            // The date sits 2 pixels in from the area's bottom-right corner; the measured sizes
            // are truncated to whole pixels.
            Point destPoint = new Point(signatureArea.Area.Right - ((int)dateStringSize.Width + dateOffset),
                                         signatureArea.Area.Bottom - ((int)dateStringSize.Height + dateOffset));
            canvas.DrawString(dateString, dateFont, Brushes.Black, destPoint);
            // Each Font made in the loop is disposed before it is replaced, and the last one is
            // disposed here.
            dateFont.Dispose();
        }


        /// <summary>
        /// Adapts the PDFTools (level, message) log event to the shared logger while
        /// AttachSignatures is running.
        /// </summary>
        private static void WriteLog(int level, string message)
        {
            Log.Logger.Write(level, message);
        }
    }
}
