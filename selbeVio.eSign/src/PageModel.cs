/*
 * Holds one page of a package: its number, matched form id, resolution, attributes text, whether
 * it starts a document, and its signatures.
 */
using selbeVio.SignatureAcquisition;
using System.Collections.Generic;

namespace selbeVio.eSign
{
    public class PageModel
    {
        /// <summary>
        /// The signature list starts empty rather than null.
        /// </summary>
        public PageModel()
        {
            this.signatures = new List<SignatureModel>();
        }

        public int number { get; set; }
        public int formId { get; set; }
        public bool beginDocument { get; set; }
        public string attributes { get; set; }
        public int dpi { get; set; }
        public List<SignatureModel> signatures { get; set; }
    }
}
