/*
 * Checks that a barcode reader finds exactly the symbologies it was configured for on one
 * synthetic page. PageWithEveryKind draws five barcodes at fixed places on a blank page. Format
 * turns an encoding into a model that scans in every direction. Each test builds a fresh reader
 * and calls ConfigureReaderFromFormats before Read.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using selbeVio.Common.BarcodeAnalysis;
using selbeVio.Common.BarcodeProcessing;
using Xunit;
using BarcodeFormat = ZXing.BarcodeFormat;

namespace selbeVio.Tests.Recognition
{
    public class BarcodeReaderTests
    {
        /// <summary>
        /// Five barcodes of different symbology, each with its own value and its own
        /// non-overlapping rectangle, so every result traces back to one drawing. For example, the
        /// QR code spans 1000..1300 across and the Code 128 code spans 100..600. The caller owns
        /// and disposes the bitmap.
        /// </summary>
        private static Bitmap PageWithEveryKind()
        {
            Bitmap page = TestPages.NewPage();
            TestPages.DrawBarcode(page, BarcodeFormat.CODE_128, "C128-0001", 100, 100, 500, 120);
            TestPages.DrawBarcode(page, BarcodeFormat.CODE_39, "C39-0002", 100, 400, 700, 120);
            TestPages.DrawBarcode(page, BarcodeFormat.QR_CODE, "QR-0003", 1000, 100, 300, 300);
            TestPages.DrawBarcode(page, BarcodeFormat.DATA_MATRIX, "DM-0004", 1000, 600, 200, 200);
            TestPages.DrawBarcode(page, BarcodeFormat.PDF_417, "PDF417-0005", 100, 900, 800, 250);
            return page;
        }

        private static BarcodeFormatModel Format(Encoding encoding)
        {
            // Only encoding and scan direction are set; both enums are cast to int because the
            // model holds plain numbers.
            return new BarcodeFormatModel { encoding = (int)encoding, scanDirection = (int)Direction.All };
        }

        [Fact]
        public void Read_FindsEveryConfiguredKindWithItsEncoding()
        {
            var reader = new BarcodeReader();
            reader.ConfigureReaderFromFormats(new[] { Encoding.Code128, Encoding.Code39, Encoding.QRCode, Encoding.DataMatrix, Encoding.PDF417 }.Select(Format).ToList());

            using (Bitmap page = PageWithEveryKind())
            {
                List<ReadResultModel> found = reader.Read(page);

                // Results are compared as sorted "value encoding" strings, so the reader's output
                // order does not matter, but a missing, extra or mislabelled barcode fails.
                Assert.Equal(
                    new[] { "C128-0001 Code128", "C39-0002 Code39", "DM-0004 DataMatrix", "PDF417-0005 PDF417", "QR-0003 QRCode" },
                    found.Select(b => b.value + " " + b.encoding).OrderBy(s => s).ToArray());
                // The found bounds only have to intersect the drawn QR rectangle, which allows for
                // margins or small offsets in what the reader reports.
                Assert.Contains(found, b => b.value == "QR-0003" && b.bounds.IntersectsWith(new Rectangle(1000, 100, 300, 300)));
            }
        }

        [Fact]
        public void Read_FindsTheNewEncodingOfAFormatThatSharesOneWithAnEarlierFormat()
        {
            var reader = new BarcodeReader();
            // The second format repeats QRCode and adds Code128 as a flag combination; the reader
            // must still pick up Code128 and report QR-0003 only once.
            reader.ConfigureReaderFromFormats(new List<BarcodeFormatModel> { Format(Encoding.QRCode), Format(Encoding.QRCode | Encoding.Code128) });

            using (Bitmap page = PageWithEveryKind())
            {
                Assert.Equal(new[] { "C128-0001", "QR-0003" }, reader.Read(page).Select(b => b.value).OrderBy(v => v).ToArray());
            }
        }

        [Fact]
        public void Read_SkipsEncodingsNotConfigured()
        {
            var reader = new BarcodeReader();
            reader.ConfigureReaderFromFormats(new List<BarcodeFormatModel> { Format(Encoding.QRCode) });

            using (Bitmap page = PageWithEveryKind())
            {
                // No sorting is needed because exactly one value is expected.
                Assert.Equal(new[] { "QR-0003" }, reader.Read(page).Select(b => b.value).ToArray());
            }
        }
    }
}
