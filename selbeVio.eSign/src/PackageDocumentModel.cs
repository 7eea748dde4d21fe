/*
 * Describes one document in a package: its identifiers, type, page count, signature progress and
 * file contents as bytes. signaturesCompleted and signatureCount are separate counters; nothing
 * here ties them together.
 */
namespace selbeVio.eSign
{
    public class PackageDocumentModel
    {
        public int documentNumber { get; set; }
        public long documentId { get; set; }
        public int applicationId { get; set; }
        public string displayName { get; set; }
        public string documentType { get; set; }
        public int documentTypeId { get; set; }
        public int pageCount { get; set; }
        public int signaturesCompleted { get; set; }
        public int signatureCount { get; set; }
        public string title { get; set; }
        public string attributes { get; set; }
        public string fileName { get; set; }
        public byte[] file { get; set; }
    }
}
