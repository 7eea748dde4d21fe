using System.Collections.Generic;

namespace selbeVio.Common.BarcodeAnalysis
{
    /// <summary>
    /// Describes one kind of barcode the forms carry: which encodings and scan directions read it
    /// (bit masks of the barcode reader's Encoding and Direction), what its value starts with and
    /// how long it is, and where in the value its document type, page number and attribute values
    /// stand. Positions are zero-based character offsets into the value.
    /// </summary>
    public class BarcodeFormatModel
    {
        public int id { get; set; }
        public string description { get; set; }
        public int encoding { get; set; }
        public int scanDirection { get; set; }
        /// <summary>
        /// The text every value of this format starts with; empty for any.
        /// </summary>
        public string prefix { get; set; }
        /// <summary>
        /// The length of every value of this format; 0 for any.
        /// </summary>
        public int length { get; set; }
        public int documentTypeStart { get; set; }
        public int documentTypeLength { get; set; }
        public bool checkForPageNumber { get; set; }
        public int pageNumberStart { get; set; }
        public int pageNumberLength { get; set; }
        /// <summary>
        /// A cover page is indexed but left out of the archive.
        /// </summary>
        public bool isCoverPage { get; set; }
        public List<BarcodeFormatAttributeModel> attributes { get; set; } = new List<BarcodeFormatAttributeModel>();
    }

    /// <summary>
    /// Where the value of one index attribute stands in a barcode value.
    /// </summary>
    public class BarcodeFormatAttributeModel
    {
        public int attributeId { get; set; }
        public int start { get; set; }
        public int length { get; set; }
    }

    /// <summary>
    /// Reads what a barcode value holds according to its barcode format.
    /// </summary>
    public class BarcodeAnalyzer
    {
        /// <summary>
        /// The first format whose encoding bits include the barcode's encoding and whose prefix
        /// and length fit the value; null when none fits.
        /// </summary>
        public BarcodeFormatModel GetBarcodeFormatFromBarcode(List<BarcodeFormatModel> barcodeFormats, int encoding, string barcode)
        {
            foreach (BarcodeFormatModel format in barcodeFormats ?? new List<BarcodeFormatModel>())
            {
                if ((format.encoding & encoding) != 0
                    && (string.IsNullOrEmpty(format.prefix) || barcode.StartsWith(format.prefix))
                    && (format.length <= 0 || barcode.Length == format.length))
                {
                    return format;
                }
            }
            return null;
        }

        /// <summary>
        /// The document type the value holds, or -1 when it holds none.
        /// </summary>
        public int GetDocumentTypeFromBarcode(BarcodeFormatModel barcodeFormat, string barcode)
        {
            return GetNumber(barcode, barcodeFormat.documentTypeStart, barcodeFormat.documentTypeLength);
        }

        /// <summary>
        /// The page number the value holds, or -1 when it holds none.
        /// </summary>
        public int GetPageNumberFromBarcode(BarcodeFormatModel barcodeFormat, string barcode)
        {
            return GetNumber(barcode, barcodeFormat.pageNumberStart, barcodeFormat.pageNumberLength);
        }

        /// <summary>
        /// Adds each attribute's value, keyed by attribute id, for the attributes the value is long
        /// enough to hold.
        /// </summary>
        public void GetAttributesFromBarcode(List<BarcodeFormatAttributeModel> attributes, string barcode, Dictionary<int, object> values)
        {
            foreach (BarcodeFormatAttributeModel attribute in attributes ?? new List<BarcodeFormatAttributeModel>())
            {
                string value = GetPart(barcode, attribute.start, attribute.length);
                if (value != null)
                {
                    values[attribute.attributeId] = value.Trim();
                }
            }
        }

        private static int GetNumber(string barcode, int start, int length)
        {
            int number;
            return int.TryParse(GetPart(barcode, start, length), out number) ? number : -1;
        }

        private static string GetPart(string barcode, int start, int length)
        {
            return length > 0 && start >= 0 && start + length <= barcode.Length ? barcode.Substring(start, length) : null;
        }
    }
}
