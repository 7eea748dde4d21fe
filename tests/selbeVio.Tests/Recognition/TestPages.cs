using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using ZXing;

namespace selbeVio.Tests.Recognition
{
    /// <summary>
    /// Letter pages drawn at 200 DPI, with barcodes drawn by ZXing and PDFs written by PDFsharp.
    /// </summary>
    internal static class TestPages
    {
        internal static Bitmap NewPage()
        {
            var page = new Bitmap(1700, 2200, PixelFormat.Format24bppRgb);
            page.SetResolution(200, 200);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
            }
            return page;
        }

        internal static void DrawBarcode(Bitmap page, BarcodeFormat format, string value, int x, int y, int width, int height)
        {
            var writer = new BarcodeWriter { Format = format, Options = new ZXing.Common.EncodingOptions { Width = width, Height = height, Margin = 10 } };
            using (Bitmap barcode = writer.Write(value))
            using (Graphics g = Graphics.FromImage(page))
            {
                g.DrawImage(barcode, x, y, barcode.Width, barcode.Height);
            }
        }

        /// <summary>A mark to find: a filled square beside a cross, on white.</summary>
        internal static Bitmap Mark()
        {
            var mark = new Bitmap(60, 60, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(mark))
            using (var pen = new Pen(Color.Black, 5))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Black, 5, 5, 20, 20);
                g.DrawLine(pen, 30, 30, 55, 55);
                g.DrawLine(pen, 55, 30, 30, 55);
            }
            return mark;
        }

        internal static byte[] Png(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// One PDF page per bitmap (the whole page one image, as a scan), then, when asked, a page
        /// with a black box drawn as vector graphics, so it has no image to hand back.
        /// </summary>
        internal static MemoryStream Pdf(IEnumerable<Bitmap> scans, bool withDrawnPage)
        {
            var document = new PdfDocument();
            foreach (Bitmap scan in scans)
            {
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(612);
                page.Height = XUnit.FromPoint(792);
                using (XGraphics g = XGraphics.FromPdfPage(page))
                using (XImage image = XImage.FromStream(new MemoryStream(Png(scan))))
                {
                    g.DrawImage(image, 0, 0, 612, 792);
                }
            }
            if (withDrawnPage)
            {
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromPoint(612);
                page.Height = XUnit.FromPoint(792);
                using (XGraphics g = XGraphics.FromPdfPage(page))
                {
                    g.DrawRectangle(XBrushes.Black, 72, 72, 144, 72);
                }
            }
            var stream = new MemoryStream();
            document.Save(stream, false);
            stream.Position = 0;
            return stream;
        }
    }
}
