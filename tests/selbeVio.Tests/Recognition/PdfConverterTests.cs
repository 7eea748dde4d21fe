/*
 * Tests PDF-to-image conversion. GetPdfPageImage is checked on a page that embeds a scanned bitmap
 * and on a page drawn as graphics, and PdfToTif on writing every page or a single page of a file
 * into a TIFF stream. Each test instance gets its own GUID-named temporary folder, made in the
 * constructor and deleted with its contents in Dispose, so concurrent instances never share files.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using selbeVio.Common.ImageProcessing;
using Xunit;

namespace selbeVio.Tests.Recognition
{
    public class PdfConverterTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PdfConverterTests-" + Guid.NewGuid());

        public PdfConverterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void GetPdfPageImage_GivesScannedPagesImageAndRendersDrawnPage()
        {
            using (Bitmap scan = TestPages.NewPage())
            {
                using (Graphics g = Graphics.FromImage(scan))
                {
                    g.FillRectangle(Brushes.Black, 100, 100, 200, 200);
                }
                // Page index 1 is read below as well, so the PDF built from this one scan is
                // expected to hold a second, drawn page after it.
                using (MemoryStream pdf = TestPages.Pdf(new[] { scan }, true))
                {
                    using (Bitmap scanned = PdfConverter.GetPdfPageImage(pdf, 0))
                    {
                        // 1700 x 2200 pixels at 200 dpi is 8.5 x 11 inches. The black square
                        // covers 100..300, so (200,200) is inside it and (400,400) is outside.
                        Assert.Equal(new Size(1700, 2200), scanned.Size);
                        Assert.Equal(200, scanned.HorizontalResolution);
                        Assert.Equal(Color.Black.ToArgb(), scanned.GetPixel(200, 200).ToArgb());
                        Assert.Equal(Color.White.ToArgb(), scanned.GetPixel(400, 400).ToArgb());
                    }

                    using (Bitmap drawn = PdfConverter.GetPdfPageImage(pdf, 1))
                    {
                        // Letter at 200 DPI; the box is drawn at 1 to 3 inches across, 1 to 2 down.
                        Assert.Equal(1700, drawn.Width);
                        Assert.Equal(2200, drawn.Height);
                        Assert.Equal(200, drawn.HorizontalResolution);
                        // At 200 dpi, (400,300) lies 2 inches across and 1.5 down, inside the box;
                        // (800,300) lies 4 inches across, past its right edge.
                        Assert.Equal(Color.Black.ToArgb(), drawn.GetPixel(400, 300).ToArgb());
                        Assert.Equal(Color.White.ToArgb(), drawn.GetPixel(800, 300).ToArgb());
                    }

                    // The caller's stream stays open for the next page.
                    Assert.True(pdf.CanRead);
                }
            }
        }

        /// <summary>
        /// A page of -1 asks for every page and gives two frames; a page of 1 gives a single frame.
        /// </summary>
        [Theory]
        [InlineData(-1, 2)]
        [InlineData(1, 1)]
        public void PdfToTif_WritesAllPagesOrOne(int page, int frames)
        {
            string pdfFile = Path.Combine(folder, "package.pdf");
            using (Bitmap scan = TestPages.NewPage())
            using (MemoryStream pdf = TestPages.Pdf(new[] { scan }, true))
            {
                // The PDF is written to disk because PdfToTif takes a file path, not a stream.
                File.WriteAllBytes(pdfFile, pdf.ToArray());
            }

            using (var tiff = new MemoryStream())
            {
                // At 100 dpi a letter page is 8.5 x 100 = 850 pixels wide, which the width
                // assertion checks.
                PdfConverter.PdfToTif(pdfFile, tiff, 100, page);

                // Rewind before decoding, since writing the TIFF left the position at the end.
                tiff.Position = 0;
                using (var image = new Bitmap(tiff))
                {
                    Assert.Equal(frames, image.GetFrameCount(FrameDimension.Page));
                    Assert.Equal(850, image.Width);
                }
            }
        }

        [Fact]
        public void PdfToTif_MissingFileThrows()
        {
            // The folder exists but this file is never created, so only the missing file can cause
            // the exception.
            Assert.Throws<FileNotFoundException>(() => PdfConverter.PdfToTif(Path.Combine(folder, "none.pdf"), new MemoryStream(), 100));
        }
    }
}
