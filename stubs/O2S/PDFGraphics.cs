// Stand-in for O2S PDF4NET drawing: page canvas, images, standard fonts, brushes and string
// layout, handing the drawing on to PDFsharp's XGraphics (fonts resolved to DejaVu Sans).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using O2S.Components.PDF4NET.Core;

namespace O2S.Components.PDF4NET.Core
{
    /// <summary>
    /// Each draw call opens an XGraphics on the page in append mode, so its content goes after what
    /// the page already holds. DrawString measures the text once and moves the anchor back by half
    /// the size per align step. Center shifts it left by half the width, and Right or Bottom by all
    /// of it.
    /// </summary>
    public class PDFRgbColor
    {
        public PDFRgbColor()
        {
        }

        public PDFRgbColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }
}

namespace O2S.Components.PDF4NET.Graphics
{
    public enum PDFStandardFontFace
    {
        Helvetica = 0
    }

    public enum PDFStringHorizontalAlign
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public enum PDFStringVerticalAlign
    {
        Top = 0,
        Middle = 1,
        Bottom = 2
    }

    public class PDFStandardFont
    {
        public PDFStandardFont(PDFStandardFontFace face, double size)
        {
            DejaVuFontResolver.Install();
            // Every standard face is drawn with DejaVu Sans, embedded in the file, so text widths
            // differ from Helvetica. The library refers to the base-14 Helvetica, which is not
            // embedded.
            Font = new XFont(face.ToString(), size);
        }

        internal XFont Font { get; }
    }

    public class PDFBrush
    {
        public PDFBrush(PDFRgbColor color)
        {
            Brush = new XSolidBrush(XColor.FromArgb(color.R, color.G, color.B));
        }

        internal XBrush Brush { get; }
    }

    public class PDFStringAppearanceOptions
    {
        public PDFStandardFont Font { get; set; }
        public PDFBrush Brush { get; set; }
    }

    /// <summary>X and Y are the anchor point; the aligns tell which side of the text sits on it.</summary>
    public class PDFStringLayoutOptions
    {
        public double X { get; set; }
        public double Y { get; set; }
        public PDFStringHorizontalAlign HorizontalAlign { get; set; }
        public PDFStringVerticalAlign VerticalAlign { get; set; }
    }

    /// <summary>An image to draw, kept as PNG.</summary>
    public class PDFImage
    {
        public PDFImage(string fileName, int frame)
        {
            using (var image = new Bitmap(fileName))
            {
                Image = FromBitmap(image, frame);
            }
        }

        public PDFImage(Bitmap image, int frame)
        {
            Image = FromBitmap(image, frame);
        }

        public PDFImage(Bitmap image) : this(image, 0)
        {
        }

        internal XImage Image { get; }

        private static XImage FromBitmap(Bitmap image, int frame)
        {
            if (image.GetFrameCount(FrameDimension.Page) > frame)
            {
                image.SelectActiveFrame(FrameDimension.Page, frame);
            }
            var png = new MemoryStream();
            using (var copy = new Bitmap(image))
            {
                copy.Save(png, ImageFormat.Png);
            }
            png.Position = 0;
            return XImage.FromStream(png);
        }
    }

    /// <summary>Draws on a page; the origin is the page's top left corner, units are points.</summary>
    public class PDFGraphics
    {
        private readonly PDFPage page;

        internal PDFGraphics(PDFPage page)
        {
            this.page = page;
        }

        public void DrawImage(PDFImage image, double x, double y, double width, double height)
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(page.Page, XGraphicsPdfPageOptions.Append))
            {
                graphics.DrawImage(image.Image, x, y, width, height);
            }
        }

        public void DrawString(string text, PDFStringAppearanceOptions appearance, PDFStringLayoutOptions layout)
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(page.Page, XGraphicsPdfPageOptions.Append))
            {
                XFont font = appearance.Font.Font;
                XSize size = graphics.MeasureString(text, font);
                double x = layout.X - size.Width * (int)layout.HorizontalAlign / 2;
                double y = layout.Y - size.Height * (int)layout.VerticalAlign / 2;
                graphics.DrawString(text, font, appearance.Brush.Brush, new XRect(x, y, size.Width, size.Height), XStringFormats.TopLeft);
            }
        }
    }

    /// <summary>Every family PDFsharp asks for is drawn with DejaVu Sans, the font Debian ships.</summary>
    internal class DejaVuFontResolver : IFontResolver
    {
        private const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        internal static void Install()
        {
            lock (FontFile)
            {
                if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new DejaVuFontResolver();
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return new FontResolverInfo("DejaVuSans");
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(FontFile);
        }
    }
}
