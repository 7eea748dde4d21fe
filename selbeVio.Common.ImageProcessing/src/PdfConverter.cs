/*
 * Converts PDF content to bitmaps or TIFF streams with the PDF4NET and PDFRender4NET libraries.
 * GetPdfPageImage takes the page's embedded image directly when it is the page's only image and
 * the page has no text, and otherwise renders the page at DefaultResolution through
 * PDF2Image_PDF4Net. Both paths read the same caller stream, so the renderer rewinds it first.
 * PdfToTif checks its inputs, then writes either every page as a multipage TIFF or one page as an
 * LZW-compressed TIFF.
 */
using System;
using System.Linq;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;

using O2S.Components.PDF4NET;
using O2S.Components.PDFRender4NET;
using O2S.Components.PDF4NET.Content;
using O2S.Components.PDFRender4NET.Printing;

namespace selbeVio.Common.ImageProcessing
{
    /// <summary>
    /// Contains functionality for handling the conversion of PDFs into different image formats.
    /// </summary>
    public class PdfConverter
    {
        /// <summary>
        /// DPI used when GetPdfPageImage has to render the page instead of extracting its image.
        /// </summary>
        public const int DefaultResolution = 200;

        public static Bitmap GetPdfPageImage(Stream pdfStream, int pageNumber)
        {
            PDFVisualImageCollection visualImages = null;
            Bitmap result;
            
            // Starts as an empty document, so if parsing the stream fails the variable is still
            // not null.
            PDFFixedDocument pdfDocument = new PDFFixedDocument();
            string text = null;
            // Any exception in this block is swallowed. Whatever was extracted before it fails
            // stays as it is, and with no images the page is rendered instead.
            try
            {
                pdfDocument = new PDFFixedDocument(pdfStream);
                PDFContentExtractor contentExtractor = new PDFContentExtractor(pdfDocument.Pages[pageNumber]);
                visualImages = contentExtractor.ExtractImages(true);
                text = contentExtractor.ExtractText();
            }
            catch
            {
            }
           
            // Send the single image straight out.
            if (visualImages?.Count == 1 
                && string.IsNullOrEmpty(text))
            {
                result = visualImages[0].GetBitmap();
                // Sets the DPI to pixels divided by the page size in inches (points / 72). For
                // example, a 1700-pixel-wide image on a 612-point page gives 1700 / 8.5 = 200 DPI.
                result.SetResolution(
                    Convert.ToInt32(result.Width / (pdfDocument.Pages[pageNumber].Width / 72)),
                    Convert.ToInt32(result.Height / (pdfDocument.Pages[pageNumber].Height / 72))
                    );
            }
            else
            {
                // Render the image natively.
                result = PDF2Image_PDF4Net(pdfStream, pageNumber, DefaultResolution);
            }
            return result;
        }

        public static void PdfToTif(string fileName, Stream outputStream, int resolution)
        {
            // Page -1 selects the all-pages path in the overload below.
            PdfToTif(fileName, outputStream, resolution, -1);
        }

        public static void PdfToTif(string fileName, Stream outputStream, int resolution, int page)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("PdfFilePath");
            }

            if (!System.IO.File.Exists(fileName))
            {
                throw new FileNotFoundException("Input file not found.", fileName);
            }

            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }

            // Any non-negative page renders just that page. A negative page renders the whole
            // document.
            if (page >= 0)
            {
                PDF2Tif_PDF4Net(fileName, outputStream, resolution, page);
                return;
            }
            PDF2Tif_PDF4Net(fileName, outputStream, resolution);            
        }

        private static void PDF2Tif_PDF4Net(string fileName, Stream outputStream, double resolution)
        {
            using PDFFile pdfDoc = PDFFile.Open(fileName);
            pdfDoc.GraphicEngine = PDFGraphicEngine.OpenSource;
            pdfDoc.GetPageImagesAsMultipageTiff(outputStream, resolution);
        }

        private static void PDF2Tif_PDF4Net(string fileName, Stream outputStream, double resolution, int page)
        {
            using PDFFile pdfDoc = PDFFile.Open(fileName);
            pdfDoc.GraphicEngine = PDFGraphicEngine.OpenSource;
            using (Bitmap image = pdfDoc.GetPageImage(page, resolution))
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    // Saving to memory and reloading gives an Image that can be re-encoded with
                    // explicit encoder parameters. memStream has to stay open while newImage is in
                    // use, which the nested usings ensure.
                    image.Save(memStream, System.Drawing.Imaging.ImageFormat.Tiff);
                    using Image newImage = Image.FromStream(memStream);
                    //** Add proper compression to the image encoding.
                    ImageCodecInfo info = (from i in ImageCodecInfo.GetImageEncoders() where i.MimeType == "image/tiff" select i).First();
                    // Asks for LZW compression and a multi-frame save. First() throws if no TIFF
                    // encoder is installed.
                    EncoderParameters encParams = new EncoderParameters(2);
                    encParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionLZW);
                    encParams.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.MultiFrame);

                    newImage.Save(outputStream, info, encParams);
                }
            }
            // Rewinds so the caller can read the TIFF from the start. Only this single-page path
            // rewinds.
            outputStream.Position = 0;
        }


        private static Bitmap PDF2Image_PDF4Net(Stream stream, int pageNumber, double resolution)
        {
            // Rewinds because the content extraction in GetPdfPageImage may have moved the stream
            // position.
            stream.Seek(0, SeekOrigin.Begin);
            // Load the PDF document from stream.
            using var pdfDoc = PDFFile.Open(stream);
            pdfDoc.GraphicEngine = PDFGraphicEngine.OpenSource;
            // Annotations are drawn along with the page content.
            return pdfDoc.GetPageImage(pageNumber, resolution, PDFPrintContent.Annotations);
        }
    }
}
