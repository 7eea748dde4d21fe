/*
 * Holds the settings data for this client: how many days to keep packages, plus lists of tablets,
 * barcode formats and applications.
 */
using selbeVio.Common.BarcodeAnalysis;
using selbeVio.Common.FormLibrary.Models;
using System.Collections.Generic;
using selbeVio.SignatureAcquisition;

namespace selbeVio.eSign
{
    public class WebDataModel
    {
        /// <summary>
        /// The lists start empty rather than null.
        /// </summary>
        public WebDataModel()
        {
            tablets = new List<TabletModel>();
            barcodeFormats = new List<BarcodeFormatModel>();
            applications = new List<ApplicationModel>();
        }

        public int daysToKeepPackages { get; set; }
        public List<TabletModel> tablets { get; set; }
        public List<BarcodeFormatModel> barcodeFormats { get; set; }
        public List<ApplicationModel> applications { get; set; }
    }
}
