/*
 * Exercises form recognition in four ways. MatchPageToForm matches a page to candidate forms by
 * barcode fields, by page position or by an image mark inside a search region. DetermineFormset
 * finds a key form across a PDF package. GetAttributesFromBarcode pulls attributes out of a
 * barcode value. Format gives the one barcode layout every barcode test shares, BarcodeForm gives
 * a form keyed by document type and barcode page number, and each value is cut into fields by the
 * positions Format sets.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using selbeVio.Common.BarcodeAnalysis;
using selbeVio.Common.BarcodeProcessing;
using selbeVio.Common.FormLibrary.Models;
using selbeVio.Common.FormsProcessing;
using Xunit;
using BarcodeFormat = ZXing.BarcodeFormat;

namespace selbeVio.Tests.Recognition
{
    public class FormsRecognitionTests
    {
        /// <summary>"SV", document type (4 digits), page number (2), attribute 7 (2): SV00420107.</summary>
        private static BarcodeFormatModel Format(bool checkForPageNumber)
        {
            // Positions are zero-based string offsets. For SV00420107: prefix "SV" at 0..1,
            // document type "0042" (42) at 2..5, page "01" at 6..7 and attribute 7 "07" at 8..9,
            // ten characters in all to match length.
            return new BarcodeFormatModel
            {
                description = "test",
                encoding = (int)Encoding.Code128,
                scanDirection = (int)Direction.All,
                prefix = "SV",
                length = 10,
                documentTypeStart = 2,
                documentTypeLength = 4,
                checkForPageNumber = checkForPageNumber,
                pageNumberStart = 6,
                pageNumberLength = 2,
                attributes = new List<BarcodeFormatAttributeModel> { new BarcodeFormatAttributeModel { attributeId = 7, start = 8, length = 2 } }
            };
        }

        private static FormSetFormModel BarcodeForm(int documentTypeId, int barcodePageNumber)
        {
            // The barcode's page field is compared with barcodePageNumber only when the barcode
            // format has checkForPageNumber set.
            return new FormSetFormModel { name = "barcode form", documentTypeId = documentTypeId, useBarcodeRecognition = true, barcodePageNumber = barcodePageNumber };
        }

        /// <summary>
        /// Traced against SV00420107 (type 42, page 01). With the page check, form page 1 matches
        /// and page 2 does not. Without it, page 2 still matches on type alone. Type 43 never
        /// matches the 42 in the barcode.
        /// </summary>
        [Theory]
        [InlineData(true, 42, 1, true)]
        [InlineData(true, 42, 2, false)]
        [InlineData(false, 42, 2, true)]
        [InlineData(false, 43, 1, false)]
        public void MatchPageToForm_ByBarcodeDocumentTypeAndPageNumber(bool checkForPageNumber, int documentTypeId, int barcodePageNumber, bool matches)
        {
            // The barcodes are handed in already read, so this covers parsing and comparison only,
            // not image decoding.
            var recognition = new FormsRecognition(new List<BarcodeFormatModel> { Format(checkForPageNumber) });
            var barcodes = new List<ReadResultModel> { new ReadResultModel { value = "SV00420107", encoding = Encoding.Code128 } };

            using (Bitmap page = TestPages.NewPage())
            {
                var found = recognition.MatchPageToForm(new List<FormSetFormModel> { BarcodeForm(documentTypeId, barcodePageNumber) }, page, 0, barcodes);

                Assert.Equal(matches, found.Count == 1);
            }
        }

        [Fact]
        public void MatchPageToForm_ByPageOrder()
        {
            // pageOrderNumber counts from one while the page index given to MatchPageToForm counts
            // from zero. Index 0 does not match order 2; index 1 does.
            var form = new FormSetFormModel { name = "second page", pageOrderNumber = 2 };
            var recognition = new FormsRecognition();

            using (Bitmap page = TestPages.NewPage())
            {
                // A null barcode list is accepted when no candidate form uses barcode recognition.
                Assert.Empty(recognition.MatchPageToForm(new List<FormSetFormModel> { form }, page, 0, null));
                Assert.Single(recognition.MatchPageToForm(new List<FormSetFormModel> { form }, page, 1, null));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MatchPageToForm_ByPageMarkInItsSearchRegion(bool markOnPage)
        {
            using (Bitmap mark = TestPages.Mark())
            using (Bitmap page = TestPages.NewPage())
            {
                using (Graphics g = Graphics.FromImage(page))
                {
                    // Either the real mark or a solid black disk of the same size is drawn in the
                    // same place. The disk shows that dark ink alone is not taken for the mark.
                    if (markOnPage)
                    {
                        g.DrawImage(mark, 520, 530, mark.Width, mark.Height);
                    }
                    else
                    {
                        g.FillEllipse(Brushes.Black, 520, 530, 60, 60);
                    }
                }
                // The mark area (520..580 both ways) lies wholly inside the search region
                // (450..650 both ways), so the matcher has to locate the image within the region.
                // The mark is stored as PNG bytes in selbevioerImage.
                var form = new FormSetFormModel
                {
                    name = "marked form",
                    pageMarks = new List<FormPageMarkModel>
                    {
                        new FormPageMarkModel { area = new Rectangle(520, 530, 60, 60), searchRegion = new Rectangle(450, 450, 200, 200), selbevioerImage = TestPages.Png(mark) }
                    }
                };

                var found = new FormsRecognition().MatchPageToForm(new List<FormSetFormModel> { form }, page, 0, null);

                Assert.Equal(markOnPage, found.Count == 1);
            }
        }

        [Theory]
        [InlineData(42, true)]
        [InlineData(43, false)]
        public void DetermineFormset_FindsKeyFormOnAPrintedPage(int keyFormDocumentType, bool recognized)
        {
            using (Bitmap first = TestPages.NewPage())
            using (Bitmap second = TestPages.NewPage())
            {
                // Page one stays blank. Page two carries SV00420201, which reads as type 42, page
                // 02, attribute "01", and so fits a form with barcode page 2.
                TestPages.DrawBarcode(second, BarcodeFormat.CODE_128, "SV00420201", 200, 200, 600, 150);
                using (MemoryStream pdf = TestPages.Pdf(new[] { first, second }, false))
                {
                    // pageCount tells the recognizer how many pages to read from the stream;
                    // pageBarcodes is filled in by DetermineFormset.
                    var package = new DetermineFormSetPackageModel { packageStream = pdf, pageCount = 2 };
                    var recognition = new FormsRecognition(new List<BarcodeFormatModel> { Format(true) });

                    bool found = recognition.DetermineFormset(new List<FormSetFormModel> { BarcodeForm(keyFormDocumentType, 2) }, 0, package);

                    Assert.Equal(recognized, found);
                    // pageBarcodes is keyed by one-based page number and holds a list even for a
                    // page without barcodes. Both cases check it, so it is filled whether or not
                    // the key form was recognized.
                    Assert.Empty(package.pageBarcodes[1]);
                    Assert.Equal("SV00420201", package.pageBarcodes[2].Single().value);
                }
            }
        }

        [Fact]
        public void GetAttributesFromBarcode_TakesEachAttributeFromItsPlace()
        {
            var values = new Dictionary<int, object>();

            // Attribute 7 takes length 2 from start 8 of SV00420107, giving "07". It is stored as
            // a string, leading zero kept, under the attribute id.
            new BarcodeAnalyzer().GetAttributesFromBarcode(Format(true).attributes, "SV00420107", values);

            Assert.Equal("07", values[7]);
        }
    }
}
