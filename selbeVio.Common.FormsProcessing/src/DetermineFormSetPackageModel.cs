/*
 * Carries one PDF package through form-set detection: the PDF stream, its page count, and the
 * barcodes already read from each page.
 */
using selbeVio.Common.BarcodeProcessing;
using selbeVio.Common.FormLibrary.Models;
using System.Collections.Generic;
using System.IO;

namespace selbeVio.Common.FormsProcessing
{
    public class DetermineFormSetPackageModel
    {
        public Stream packageStream { get; set; }

        public int pageCount { get; set; }

        /// <summary>
        /// Keyed by 1-based page number; DetermineFormset fills it so that each page is read for
        /// barcodes only once.
        /// </summary>
        public Dictionary<int, List<ReadResultModel>> pageBarcodes { get; set; }

        public DetermineFormSetPackageModel()
        {
            pageBarcodes = new Dictionary<int, List<ReadResultModel>>();
        }
    }
}
