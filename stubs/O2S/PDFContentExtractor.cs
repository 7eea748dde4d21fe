// Stand-in for O2S PDF4NET content extraction (a page's images and text) and its merger, reading
// the PDF objects through PDFsharp.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace O2S.Components.PDF4NET.Content
{
    /// <summary>
    /// Reads a page's images and text straight from PDFsharp objects. ExtractImages walks the
    /// page's /XObject resources, and those of form XObjects if asked, decoding each image.
    /// ExtractText walks the parsed content stream, and PDFMerger copies every imported page into a
    /// new PdfDocument.
    /// </summary>
    public enum PDFVisualImageSaveFormat
    {
        Tiff = 0
    }

    /// <summary>An image drawn on a page, decoded to its pixels.</summary>
    public class PDFVisualImage
    {
        private readonly Bitmap image;

        internal PDFVisualImage(Bitmap image)
        {
            this.image = image;
        }

        public int Width => image.Width;
        public int Height => image.Height;

        public Bitmap GetBitmap()
        {
            return new Bitmap(image);
        }

        public void Save(Stream stream, PDFVisualImageSaveFormat format)
        {
            image.Save(stream, ImageFormat.Tiff);
        }
    }

    public class PDFVisualImageCollection : List<PDFVisualImage>
    {
    }

    public class PDFContentExtractor
    {
        private readonly PDFPage page;

        public PDFContentExtractor(PDFPage page)
        {
            this.page = page;
        }

        /// <summary>The image XObjects of the page, including those inside its form XObjects.</summary>
        public PDFVisualImageCollection ExtractImages(bool includeForms)
        {
            var images = new PDFVisualImageCollection();
            AddImages(page.Page.Elements.GetDictionary("/Resources"), includeForms, images);
            return images;
        }

        private static void AddImages(PdfDictionary resources, bool includeForms, PDFVisualImageCollection images)
        {
            PdfDictionary xObjects = resources?.Elements.GetDictionary("/XObject");
            // Images come from the resource dictionaries, not from the drawing operators that the
            // library's extractor follows. So an image that is listed but never painted is still
            // returned, and one painted several times appears once.
            foreach (string name in xObjects?.Elements.Keys ?? new string[0])
            {
                PdfDictionary xObject = xObjects.Elements.GetDictionary(name);
                string subtype = xObject?.Elements.GetName("/Subtype");
                if (subtype == "/Image")
                {
                    images.Add(new PDFVisualImage(Decode(xObject)));
                }
                else if (subtype == "/Form" && includeForms)
                {
                    AddImages(xObject.Elements.GetDictionary("/Resources"), includeForms, images);
                }
            }
        }

        private static Bitmap Decode(PdfDictionary image)
        {
            PdfItem filter = image.Elements["/Filter"];
            if ((filter as PdfName)?.Value == "/DCTDecode" || (filter as PdfArray)?.Elements.GetName(0) == "/DCTDecode")
            {
                using (var jpeg = Image.FromStream(new MemoryStream(image.Stream.Value)))
                {
                    return new Bitmap(jpeg);
                }
            }
            int width = image.Elements.GetInteger("/Width");
            int height = image.Elements.GetInteger("/Height");
            bool mask = image.Elements.GetBoolean("/ImageMask");
            int bits = mask ? 1 : image.Elements.GetInteger("/BitsPerComponent");
            byte[] data = image.Stream.UnfilteredValue;
            PdfItem colorSpace = image.Elements.GetObject("/ColorSpace") ?? image.Elements["/ColorSpace"];
            colorSpace = (colorSpace as PdfReference)?.Value ?? colorSpace;
            byte[] palette = null;
            int components = Components(colorSpace);
            if (colorSpace is PdfArray array && array.Elements.GetName(0) == "/Indexed")
            {
                PdfItem lookup = array.Elements[3];
                lookup = (lookup as PdfReference)?.Value ?? lookup;
                palette = lookup is PdfDictionary table ? table.Stream.UnfilteredValue : Encoding.GetEncoding(28591).GetBytes(((PdfString)lookup).Value);
                components = 1;
            }
            int paletteComponents = palette == null ? 0 : Components(((PdfArray)colorSpace).Elements[1] is PdfReference r ? r.Value : ((PdfArray)colorSpace).Elements[1]);
            int stride = (width * components * bits + 7) / 8;
            int max = (1 << bits) - 1;
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var pixels = new int[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    var samples = new int[components];
                    for (int c = 0; c < components; c++)
                    {
                        int bit = (x * components + c) * bits;
                        int offset = y * stride + bit / 8;
                        int value = offset < data.Length ? data[offset] : 0;
                        samples[c] = bits == 8 ? value : (value >> (8 - bits - bit % 8)) & max;
                    }
                    if (palette != null)
                    {
                        int start = samples[0] * paletteComponents;
                        samples = Enumerable.Range(0, paletteComponents).Select(c => start + c < palette.Length ? palette[start + c] : 0).ToArray();
                    }
                    int scale = palette != null ? 255 : max;
                    int[] rgb = samples.Select(s => s * 255 / scale).ToArray();
                    if (mask)
                    {
                        rgb[0] = 255 - rgb[0];
                    }
                    // Four-component CMYK samples are shown by their first three values read as
                    // RGB, where the library converts CMYK to RGB colours.
                    pixels[y * width + x] = rgb.Length >= 3
                        ? Color.FromArgb(rgb[0], rgb[1], rgb[2]).ToArgb()
                        : Color.FromArgb(rgb[0], rgb[0], rgb[0]).ToArgb();
                }
            }
            BitmapData locked = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
            {
                System.Runtime.InteropServices.Marshal.Copy(pixels, y * width, locked.Scan0 + y * locked.Stride, width);
            }
            bitmap.UnlockBits(locked);
            return bitmap;
        }

        private static int Components(PdfItem colorSpace)
        {
            if (colorSpace is PdfArray array)
            {
                return array.Elements.GetName(0) == "/ICCBased" ? array.Elements.GetDictionary(1).Elements.GetInteger("/N") : Components(array.Elements[0]);
            }
            string name = (colorSpace as PdfName)?.Value;
            return name == "/DeviceRGB" || name == "/CalRGB" ? 3 : name == "/DeviceCMYK" ? 4 : 1;
        }

        /// <summary>The strings the page's content shows, in content order.</summary>
        public string ExtractText()
        {
            var text = new StringBuilder();
            AddText(ContentReader.ReadContent(page.Page), text);
            return text.ToString();
        }

        private static void AddText(CObject content, StringBuilder text)
        {
            switch (content)
            {
                case CString value:
                    text.Append(value.Value);
                    break;
                // Strings are appended undecoded with nothing between them, so TJ spacing numbers
                // and positioning operators give no spaces or line breaks. The library maps glyphs
                // through the page fonts and lays the text out in lines.
                case COperator op when op.OpCode.Name == "Tj" || op.OpCode.Name == "TJ" || op.OpCode.Name == "'" || op.OpCode.Name == "\"":
                    foreach (CObject operand in op.Operands)
                    {
                        AddText(operand, text);
                    }
                    break;
                case CSequence sequence when !(sequence is COperator):
                    foreach (CObject item in sequence)
                    {
                        AddText(item, text);
                    }
                    break;
            }
        }
    }
}

namespace O2S.Components.PDF4NET.Utilities
{
    public class PDFMerger
    {
        /// <summary>Writes the pages of every input, in order, as one PDF; each input is read from its start.</summary>
        public static void MergeFiles(Stream output, params Stream[] inputs)
        {
            var merged = new PdfDocument();
            foreach (Stream input in inputs)
            {
                PdfDocument source = PdfReader.Open(new MemoryStream(PDFFixedDocument.ReadAll(input)), PdfDocumentOpenMode.Import);
                foreach (PdfPage page in source.Pages)
                {
                    merged.AddPage(page);
                }
            }
            merged.Save(output, false);
        }
    }
}
