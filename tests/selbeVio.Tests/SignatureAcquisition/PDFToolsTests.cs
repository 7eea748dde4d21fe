/*
 * Tests PDFTools: building a PDF from a TIFF scan, attaching signature areas to a PDF, reading
 * them back, and encrypting Topaz signature data with a key derived from the page images. DrawTiff
 * writes a known scanned page. Areas supplies three signature areas of different kinds.
 * PointsWithKey decrypts signature data through SigPlusNET to tell whether a key fits. Each test
 * instance owns a temporary folder that Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using O2S.Components.PDF4NET;
using selbeVio.SignatureAcquisition;
using selbeVio.SignatureAcquisition.Common;
using Topaz;
using Xunit;

namespace selbeVio.Tests.SignatureAcquisition
{
    public class PDFToolsTests : IDisposable
    {
        /// <summary>
        /// The folder is created while the field is initialized, so it exists before any test
        /// writes into it.
        /// </summary>
        private readonly string mFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sigpdf-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(mFolder, true);

        /// <summary>
        /// A scanned page drawn here, 850 x 1100 pixels at 100 dpi (612 x 792 points), written as an
        /// 8-bit grey TIFF by hand because Mono's TIFF encoder leaves out the resolution.
        /// </summary>
        private string DrawTiff(string name)
        {
            string path = Path.Combine(mFolder, name);
            const int width = 850, height = 1100;
            using (var page = new Bitmap(width, height))
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 100, 900, 300, 4);
                    g.DrawString(name, SystemFonts.DefaultFont, Brushes.Black, 100, 100);
                }
                // Each entry is tag, field type, count and value, which the loop writes as two
                // 16-bit and two 32-bit numbers, 12 bytes in all. Offsets follow that layout: 8
                // header bytes + 2 for the count + 12 x 12 entries + 4 for the next-directory
                // offset = 158, where the two rationals start (158 and 166). The pixel bytes
                // follow them at 174, one byte per pixel, width x height bytes in all.
                uint[][] tags =
                {
                    new uint[] { 256, 4, 1, width }, new uint[] { 257, 4, 1, height }, new uint[] { 258, 3, 1, 8 },
                    new uint[] { 259, 3, 1, 1 }, new uint[] { 262, 3, 1, 1 }, new uint[] { 273, 4, 1, 8 + 2 + 12 * 12 + 4 + 16 },
                    new uint[] { 277, 3, 1, 1 }, new uint[] { 278, 4, 1, height }, new uint[] { 279, 4, 1, width * height },
                    new uint[] { 282, 5, 1, 8 + 2 + 12 * 12 + 4 }, new uint[] { 283, 5, 1, 8 + 2 + 12 * 12 + 4 + 8 }, new uint[] { 296, 3, 1, 2 }
                };
                writer.Write(new byte[] { 0x49, 0x49, 42, 0 });
                // The directory starts at offset 8, right after the header.
                writer.Write(8u);
                writer.Write((ushort)tags.Length);
                foreach (uint[] tag in tags)
                {
                    writer.Write((ushort)tag[0]);
                    writer.Write((ushort)tag[1]);
                    writer.Write(tag[2]);
                    writer.Write(tag[3]);
                }
                // A zero next-directory offset makes this the only image in the file.
                writer.Write(0u);
                // The two rationals, each 100 over 1, at offsets 158 and 166 as the directory
                // points to them.
                foreach (uint value in new uint[] { 100, 1, 100, 1 })
                    writer.Write(value);
                // One grey byte per pixel, row by row: brightness 0..1 scaled to 0..255, so white
                // is 255 and the black bar 0.
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        writer.Write((byte)(page.GetPixel(x, y).GetBrightness() * 255));
            }
            return path;
        }

        /// <summary>
        /// Three areas on page 1: Topaz with SimulatedSignatureData, Topaz with empty data, and
        /// Verifast with the plain string "reqNbr-1". Reading back keeps this order.
        /// </summary>
        private static List<DocumentSignatureArea> Areas() => new List<DocumentSignatureArea>
        {
            new DocumentSignatureArea(1, SignatureData.SimulatedSignatureData, new Rectangle(100, 850, 300, 60), SystemType.TopazSignatureSystem),
            new DocumentSignatureArea(1, string.Empty, new Rectangle(500, 850, 300, 60), SystemType.TopazSignatureSystem),
            new DocumentSignatureArea(1, "reqNbr-1", new Rectangle(100, 950, 300, 60), SystemType.VerifastSignatureSystem)
        };

        /// <summary>
        /// Loads the auto key into SigPlusNET, sets the encryption mode and the signature string,
        /// then counts the points. A wrong key yields zero points and the right key some, which
        /// serves as the decryption check.
        /// </summary>
        private static int PointsWithKey(string sigString, string key)
        {
            using (var sigPlus = new SigPlusNET())
            {
                sigPlus.AutoKeyStart();
                sigPlus.SetAutoKeyData(key);
                sigPlus.AutoKeyFinish();
                sigPlus.SetEncryptionMode(2);
                sigPlus.SetSigString(sigString);
                return sigPlus.NumberOfTabletPoints();
            }
        }

        [Fact]
        public void AttachSignaturesEmbedsTheTopazDataEncryptedWithThePageImages()
        {
            string plain = Path.Combine(mFolder, "plain.pdf");
            // Converting with null areas gives a PDF without signature data, and GetSignatureData
            // reports that as null rather than an empty list.
            PDFTools.ConvertReceipt(DrawTiff("page.tif"), plain, null);
            Assert.Null(PDFTools.GetSignatureData(plain));

            string signed = Path.Combine(mFolder, "signed.pdf");
            // AttachSignatures reads the source opened read-only and returns the new PDF in
            // memory, which is then written to its own file.
            using (var source = File.OpenRead(plain))
            using (MemoryStream result = PDFTools.AttachSignatures(source, Areas()))
                File.WriteAllBytes(signed, result.ToArray());

            List<DocumentSignatureArea> read = PDFTools.GetSignatureData(signed);
            Assert.Equal(3, read.Count);
            Assert.Equal(new Rectangle(100, 950, 300, 60), read[2].Location);
            Assert.Equal("reqNbr-1", read[2].SignatureData);
            Assert.Equal(string.Empty, read[1].SignatureData);
            // Topaz data comes back changed because it is encrypted, while the empty and Verifast
            // entries come back exactly as given.
            Assert.NotEqual(SignatureData.SimulatedSignatureData, read[0].SignatureData);

            // The key is a hash of the signed PDF's images. Decrypting with any other key gives no
            // points and with this key gives some, which ties the signature to these page images.
            string key = PDFTools.GetPdfImageHash(new PDFFixedDocument(signed));
            Assert.NotEmpty(key);
            Assert.Equal(0, PointsWithKey(read[0].SignatureData, "another page"));
            Assert.True(PointsWithKey(read[0].SignatureData, key) > 0);
        }

        [Fact]
        public void ConvertReceiptBuildsThePdfFromTheTiffWithTheSignatures()
        {
            string pdf = Path.Combine(mFolder, "receipt.pdf");
            PDFTools.ConvertReceipt(DrawTiff("receipt.tif"), pdf, Areas());

            var doc = new PDFFixedDocument(pdf);
            Assert.Equal(1, doc.Pages.Count);
            // 850 x 1100 pixels at 100 dpi is 8.5 x 11 inches, or 612 x 792 points, so the page
            // size follows the TIFF's resolution.
            Assert.Equal(612, doc.Pages[0].Width, 0);
            Assert.Equal(792, doc.Pages[0].Height, 0);
            List<DocumentSignatureArea> read = PDFTools.GetSignatureData(pdf);
            Assert.Equal(3, read.Count);
            Assert.True(PointsWithKey(read[0].SignatureData, PDFTools.GetPdfImageHash(doc)) > 0);
        }

        [Fact]
        public void ReceiptsConvertedAtOnceKeepTheirOwnSignatures()
        {
            string tiff = DrawTiff("receipt.tif");
            string[] pdfs = Enumerable.Range(0, 8).Select(i => Path.Combine(mFolder, i + ".pdf")).ToArray();

            // Eight conversions of the same TIFF run in parallel, each storing its own output path
            // as the signature data. Each PDF must read back its own path, so nothing may carry
            // over between concurrent calls.
            System.Threading.Tasks.Parallel.ForEach(pdfs, pdf => PDFTools.ConvertReceipt(tiff, pdf,
                new List<DocumentSignatureArea> { new DocumentSignatureArea(1, pdf, new Rectangle(100, 950, 300, 60), SystemType.VerifastSignatureSystem) }));

            // Verifast area data is stored unencrypted, so it can be compared as it is.
            Assert.All(pdfs, pdf => Assert.Equal(pdf, PDFTools.GetSignatureData(pdf)[0].SignatureData));
        }
    }
}
