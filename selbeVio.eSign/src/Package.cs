using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace selbeVio.eSign
{
    /// <summary>
    /// A printed document being signed: a copy of the PDF in the Packages folder, named by the
    /// package's receipt number, and its pages keyed by page number from 1.
    /// </summary>
    public class Package
    {
        /// <summary>
        /// Copies the document into the Packages folder and reads its pages.
        /// </summary>
        public Package(string documentPath)
        {
            Status = new PackageStatus(ReceiptNumberGenerator.GenerateReceiptNumber(Properties.Settings.Default.ClientID));
            PackageFilePath = Path.Combine(EsignEnvironment.LocalAppDataPath, "Packages", Status.ReceiptNumber + ".pdf");
            File.Copy(documentPath, PackageFilePath);

            int pageCount;
            using (var packageStream = GetPackageStream(FileMode.Open, FileAccess.Read, FileShare.Read))
                pageCount = ImageTools.GetPdfPageCount(packageStream.UnderlyingStream);

            for (int pageNumber = 1; pageNumber <= pageCount; pageNumber++)
            {
                var page = new Page { PageNumber = pageNumber, ViewPageIndex = pageNumber, FilePageIndex = pageNumber - 1, FilePath = PackageFilePath };
                // The page size and resolution are those of the page image the forms are matched on.
                using (var image = page.GetImage())
                {
                    page.HorizontalResolution = image.HorizontalResolution;
                    page.VerticalResolution = image.VerticalResolution;
                    page.PageSize = image.Size;
                }
                Pages[pageNumber] = page;
            }
        }

        public PackageStatus Status { get; }

        /// <summary>
        /// The server's id of the package; 0 until the server has stored it.
        /// </summary>
        public long PackageID { get; set; }

        public FormSet FormSetClass { get; set; }

        public string ArchivePath { get; set; }

        public string PackageFilePath { get; }

        public ConcurrentDictionary<int, Page> Pages { get; } = new ConcurrentDictionary<int, Page>();

        public int TotalPages => Pages.Count;

        public SafeFileStream GetPackageStream(FileMode mode, FileAccess access, FileShare share)
        {
            return new SafeFileStream(PackageFilePath, mode, access, share);
        }

        public byte[] GetPackageFileBytes()
        {
            using (var packageStream = GetPackageStream(FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var bytes = new MemoryStream())
            {
                packageStream.UnderlyingStream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        /// <summary>
        /// The pages shown during signing that the user has not viewed yet, in page order.
        /// </summary>
        public IEnumerable<Page> GetUnreadPages()
        {
            return Pages.Values.Where(p => !p.Viewed && p.IsViewable()).OrderBy(p => p.PageNumber);
        }

        public bool AllAreasSigned()
        {
            return Pages.Values.All(p => p.AllAreasSigned());
        }

        /// <summary>
        /// Every value the package's pages hold for the attribute column, in page order.
        /// </summary>
        public StringCollection GetAttributeValues(string columnName)
        {
            var values = new StringCollection();
            foreach (var page in Pages.Values.Where(p => p.Form != null).OrderBy(p => p.PageNumber))
            {
                foreach (var attribute in page.Form.attributes.Where(a => a.columnName == columnName && !string.IsNullOrEmpty(a.dataValue)))
                    AttributeHelper.CopyValues(attribute, ref values);
            }
            return values;
        }
    }
}
