/*
 * Holds one package as a whole: its identifiers, form set, who stored it and when, its status with
 * text, optional remote-signing and workflow ids, its file bytes, and lists of attributes,
 * activity entries, documents and pages.
 */
using selbeVio.Common.FormsProcessing;
using System;
using System.Collections.Generic;

namespace selbeVio.eSign
{
    public class PackageModel
    {
        /// <summary>
        /// Starts all four lists empty rather than null, so code can iterate a new instance without
        /// a null check; a setter can still replace a list with null.
        /// </summary>
        public PackageModel()
        {
            attributes = new List<PackageAttributeModel>();
            activities = new List<PackageActivityLogModel>();
            documents = new List<PackageDocumentModel>();
            pages = new List<PageModel>();
        }

        public long id { get; set; }
        public int formSetId { get; set; }
        public string formSetName { get; set; }
        public string title { get; set; }
        public string storedByUser { get; set; }
        public int storedByUserId { get; set; }
        public DateTime originationDate { get; set; }
        public string receiptNumber { get; set; }
        public PackageStatus.PackageStates status { get; set; }
        public string statusDescription { get; set; }
        public string statusMessage { get; set; }
        public int clientId { get; set; }
        public byte[] fileBytes { get; set; }
        public int? oleProfileId { get; set; }
        public int? olePackageId { get; set; }
        public int? workflowPlanId { get; set; }
        /// <summary>
        /// These ids are nullable, so a package without a remote-signing profile, workflow plan or
        /// work item keeps null rather than 0.
        /// </summary>
        public long? workItemId { get; set; }

        public List<PackageAttributeModel> attributes { get; set; }
        public List<PackageActivityLogModel> activities { get; set; }
        public List<PackageDocumentModel> documents { get; set; }
        public List<PageModel> pages { get; set; }
    }
}
