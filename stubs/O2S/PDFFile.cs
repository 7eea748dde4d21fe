// Stand-in for O2S PDFRender4NET (PDF pages to images) and PDF4NET's page extraction, one
// PDFFile for both: pages are rendered by PDFtoImage (PDFium), pages are copied by PDFsharp.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PdfSharp.Pdf.IO;
using O2S.Components.PDFRender4NET;
using O2S.Components.PDFRender4NET.Printing;
using SkiaSharp;

namespace O2S.Components.PDFRender4NET
{
    public enum PDFGraphicEngine
    {
        Default = 0,
        OpenSource = 1
    }
}

namespace O2S.Components.PDFRender4NET.Printing
{
    public enum PDFPrintContent
    {
        Content = 0,
        Annotations = 1
    }
}

namespace O2S.Components.PDF4NET
{
    public class PDFFile : System.IDisposable
    {
        private readonly byte[] data;
        private PDFFixedDocument importSource;

        /// <summary>Reads the whole stream from its start; the stream stays open.</summary>
        public PDFFile(Stream stream)
        {
            data = PDFFixedDocument.ReadAll(stream);
        }

        public static PDFFile Open(string fileName)
        {
            using (var file = File.OpenRead(fileName))
            {
                return new PDFFile(file);
            }
        }

        public static PDFFile Open(Stream stream)
        {
            return new PDFFile(stream);
        }

        /// <summary>Nothing stays open: the PDF was read whole when it was opened.</summary>
        public void Dispose()
        {
        }

        /// <summary>PDFium renders whichever engine is named.</summary>
        public PDFGraphicEngine GraphicEngine { get; set; }

        public int PageCount => PDFtoImage.Conversion.GetPageCount(data);

        /// <summary>A page (zero-based) to add to another PDFFixedDocument.</summary>
        public PDFPage ExtractPage(int pageIndex)
        {
            importSource = importSource ?? new PDFFixedDocument(data, PdfDocumentOpenMode.Import);
            return importSource.Pages[pageIndex];
        }

        public Bitmap GetPageImage(int pageIndex, double resolution)
        {
            return GetPageImage(pageIndex, resolution, PDFPrintContent.Content);
        }

        /// <summary>The page (zero-based) at the given DPI, its size in pixels rounded from its size in points, the Bitmap's resolution set to it.</summary>
        public Bitmap GetPageImage(int pageIndex, double resolution, PDFPrintContent content)
        {
            SizeF points = PDFtoImage.Conversion.GetPageSize(data, pageIndex);
            var options = new PDFtoImage.RenderOptions(Dpi: (int)resolution, Width: (int)System.Math.Round(points.Width * resolution / 72), Height: (int)System.Math.Round(points.Height * resolution / 72), WithAnnotations: content == PDFPrintContent.Annotations);
            using (SKBitmap page = PDFtoImage.Conversion.ToImage(data, pageIndex, null, options))
            using (SKData png = page.Encode(SKEncodedImageFormat.Png, 100))
            using (var stream = new MemoryStream(png.ToArray()))
            using (var image = Image.FromStream(stream))
            {
                var bitmap = new Bitmap(image);
                bitmap.SetResolution((float)resolution, (float)resolution);
                return bitmap;
            }
        }

        /// <summary>Writes every page at the given DPI as one multipage TIFF.</summary>
        public void GetPageImagesAsMultipageTiff(Stream output, double resolution)
        {
            var pages = new List<Bitmap>();
            try
            {
                for (int i = 0; i < PageCount; i++)
                {
                    pages.Add(GetPageImage(i, resolution));
                }
                StandIns.MultipageTiff.Write(output, pages);
            }
            finally
            {
                pages.ForEach(p => p.Dispose());
            }
        }
    }
}
