using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using selbeVio.Common.FormLibrary;
using selbeVio.Common.FormLibrary.Models;
using selbeVio.Common.BarcodeAnalysis;
using selbeVio.Common.BarcodeProcessing;
using selbeVio.Common.FormsProcessing;
using selbeVio.Common.ImageProcessing;
using System.IO;
namespace selbeVio.eSign
{
    
    /// <summary>
    /// One scanned page of a document package, tracking its assigned form, barcodes, local and
    /// remote signature areas, and whether the signer has viewed it.
    /// </summary>
    public class Page
    {
        #region Fields

        internal bool Viewed;

        internal PageSignature UnsignedArea;

        private FormSetFormModel _form;

        #endregion
        
        #region Properties
        public bool Recognized { get; set; } = false;

        public bool AreasDrawn { get; set; } = false;

        public int FilePageIndex { get; set; }

        public string FilePath { get; set; }

        public int ViewPageIndex { get; set; }

        /// <summary>
        /// Physical page number in the source document
        /// </summary>
        public int PageNumber { get; set; }
        
        public double HorizontalResolution { get; set; }

        public double VerticalResolution { get; set; }
        
        public Size PageSize { get; set; }

        public string DocumentTypeDescription
        {
            get { return Form == null ? "Unassigned" : Form.documentTypeDisplayName; }
        }

        public string FormDescription
        {
            get { return Form == null ? "Unassigned" : Form.name; }
        }

        public FormSetFormModel Form
        {
            get { return _form; }
            set
            {
                // Areas built for the previous form would not match the new one, so assigning a
                // form always empties SignatureAreas and RemoteSignatures first; rebuild them with
                // CreatePageSignatureAreas afterwards.
                SignatureAreas.Clear();
                RemoteSignatures.Clear();
                _form = value;
            }
        }

        public List<ReadResultModel> Barcodes { get; set; }

        /// <summary>
        /// List of signature areas required for the current page.
        /// </summary>
        public List<PageSignature> SignatureAreas
        {
            get;
        } = new List<PageSignature>();

        /// <summary>
        /// List of remote signature areas required for the current page.
        /// </summary>
        public List<PageRemoteSignature> RemoteSignatures
        {
            get;
        } = new List<PageRemoteSignature>();

        #endregion

        #region Methods

        #region Barcode Methods

        public void ReadBarcodes(Bitmap pageImage, BarcodeReader barcodeReader)
        {
            Log.WriteEntry(2, "Enter ReadBarcodes()");
            Barcodes = barcodeReader.Read(pageImage);
            Log.WriteEntry(3, string.Format("Page {0} has {1} barcodes", ViewPageIndex, Barcodes.Count));
            Log.WriteEntry(2, "Exit ReadBarcodes()");
        }

        #endregion

        #region Signature Areas Methods

        /// <summary>
        /// Creates the local and remote signature areas of the assigned form for the given signers.
        /// </summary>
        /// <param name="documentSigners">The signers signing in person.</param>
        /// <param name="remoteSigners">The signers signing remotely.</param>
        public void CreatePageSignatureAreas(DocumentSignerList documentSigners, List<RemoteDocumentSigner> remoteSigners)
        {
            // Every branch of this condition requires Form to be non-null, so any page with a form
            // gets areas, whether or not its smart form is shown during signing.
            if (Form != null || (Form?.smartForm?.showDuringSigning ?? false))
            {
                // Counts the areas created so far for each (signer type, signer number) pair.
                var createdAreaCounts = new Dictionary<(string, int), int>();

                foreach (FormSignatureModel signatureArea in Form.signatures)
                {
                    DocumentSigner documentSigner = documentSigners.GetBySignerType(signatureArea.signerType);
                    RemoteDocumentSigner remoteSigner = remoteSigners.FirstOrDefault(s => s.SignerType == signatureArea.signerType && s.SignerNumber == signatureArea.signerNumber);

                    // A remote signer matching both type and number takes the area, and no local
                    // area is created for it.
                    if (remoteSigner != null)
                    {
                        CreateRemoteSignatureArea(signatureArea.area, remoteSigner, signatureArea.signatureZoneSetting);
                    }
                    else if (documentSigner != null)
                    {
                        var signerKey = (signatureArea.signerType, signatureArea.signerNumber);
                        int areaCount = createdAreaCounts.ContainsKey(signerKey) ? createdAreaCounts[signerKey] : 0;

                        // A new signer number of a type is admitted only while fewer numbers of
                        // that type have areas than documentSigner.SignerCount; a number that
                        // already has an area always gets its further areas. With SignerCount 1,
                        // signer 1's two areas are both created, but an area for signer 2 is not.
                        if (createdAreaCounts.Count(entry => entry.Key.Item1 == signatureArea.signerType) < documentSigner.SignerCount || areaCount > 0)
                        {
                            // Signer numbers above the local plus remote signer count get no area.
                            // For example, with 2 local and 1 remote signer, number 4 is dropped.
                            if (signatureArea.signerNumber <= documentSigner.SignerCount + remoteSigners.Count)
                            {
                                CreateSignatureArea(signatureArea, PageSignature.SignedStatusEnum.Unsigned);
                                createdAreaCounts[signerKey] = areaCount + 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a signature area for the form signature if it is contained on the page.
        /// </summary>
        /// <param name="formSignature">The signature defined on the form.</param>
        /// <param name="signedStatus">The initial signing status.</param>
        /// <returns>The created signature area, or null if it is not contained on the page</returns>
        public PageSignature CreateSignatureArea(FormSignatureModel formSignature, PageSignature.SignedStatusEnum signedStatus)
        {
            PageSignature signatureArea = null;

            // An area is kept only if it lies within the page's bottom and right edges and its Top
            // is above zero. An empty PageSize means the size is unknown, and then every area is
            // accepted.
            if ((formSignature.area.Bottom <= PageSize.Height && formSignature.area.Right <= PageSize.Width && formSignature.area.Top > 0) || PageSize == Size.Empty)
            {
                signatureArea = new PageSignature(formSignature.area)
                {
                    SignedStatus = signedStatus,
                    SignerNumber = formSignature.signerNumber,
                    SignerType = formSignature.signerType,
                    ShowDateSigned = formSignature.showDateSigned,
                    ZoneSetting = formSignature.signatureZoneSetting
                };
                SignatureAreas.Add(signatureArea);
            }
            else
            {
                Log.WriteEntry(3, string.Format("Signature area for signer {0} {1} is not contained on the page", formSignature.signerType, formSignature.signerNumber));
            }

            // Returns null when the area is off the page, so callers must check the result.
            return signatureArea;
        }

        /// <summary>
        /// Adds a remote signature area if it is contained on the page.
        /// </summary>
        /// <param name="area">The area to place the signature.</param>
        /// <param name="remoteSigner">The remote signer.</param>
        /// <param name="zoneSetting">The signature zone setting.</param>
        public void CreateRemoteSignatureArea(Rectangle area, RemoteDocumentSigner remoteSigner, Signature.SignatureZoneSetting zoneSetting)
        {
            if ((area.Bottom <= PageSize.Height && area.Right <= PageSize.Width && area.Top > 0) || PageSize == Size.Empty)
            {
                RemoteSignatures.Add(new PageRemoteSignature(area, remoteSigner.SignerType)
                {
                    FirstName = remoteSigner.FirstName,
                    LastName = remoteSigner.LastName,
                    Email = remoteSigner.Email,
                    SignerNumber = remoteSigner.SignerNumber,
                    ZoneSetting = zoneSetting
                });
                return;
            }

            Log.WriteEntry(3, string.Format("Signature area for remote signer {0} {1} is not contained on the page", remoteSigner.SignerType, remoteSigner.SignerNumber));
        }

        /// <summary>
        /// The match is on the exact top-left corner only; the first area at that point wins, and
        /// null is returned when none matches.
        /// </summary>
        public PageSignature GetSignatureAreaByLocation(Point location)
        {
            foreach (PageSignature signatureArea in SignatureAreas)
            {
                if (signatureArea.Area.Location == location)
                {
                    return signatureArea;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when there are no areas at all.
        /// </summary>
        public bool AllAreasSigned()
        {
            foreach (PageSignature signatureArea in SignatureAreas)
            {
                if (signatureArea.NeedsSignature)
                {
                    return false;
                }
            }

            return true;
        }

        public int GetUnsignedAreaCountByType(string signerType, int signerNumber)
        {
            int unsignedCount = 0;

            foreach (PageSignature signatureArea in SignatureAreas)
            {
                if (signatureArea.NeedsSignature && signatureArea.SignerType == signerType && signatureArea.SignerNumber == signerNumber)
                {
                    unsignedCount++;
                }
            }

            return unsignedCount;
        }

        /// <summary>
        /// Sets UnsignedArea to the topmost unsigned area of the given signer.
        /// </summary>
        /// <returns>True if an unsigned area was found</returns>
        public bool NextUnsignedSignatureArea(string signerType, int signerNumber)
        {
            var signatureList = new SortedList<int, PageSignature>();

            foreach (PageSignature signatureArea in SignatureAreas)
            {
                if (signatureArea.NeedsSignature && signatureArea.SignerType == signerType && signatureArea.SignerNumber == signerNumber)
                {
                    AddSignatureAreaToSortedList(signatureArea, signatureList);
                }
            }

            UnsignedArea = GetTopMostSignature(signatureList);

            return UnsignedArea != null;
        }

        /// <summary>
        /// Sets UnsignedArea to the next unsigned area, preferring the signer of the current area.
        /// </summary>
        /// <returns>True if an unsigned area was found</returns>
        public bool NextUnsignedSignatureArea()
        {
            var signatureList = new SortedList<int, PageSignature>();

            // The current area has just been signed or skipped, so stay with the same signer and
            // take their next area in list order, not the topmost.
            if (UnsignedArea != null && !UnsignedArea.NeedsSignature)
            {
                int signerNumber = UnsignedArea.SignerNumber;
                string signerType = UnsignedArea.SignerType;
                UnsignedArea = null;

                foreach (PageSignature signatureArea in SignatureAreas)
                {
                    if (signatureArea.NeedsSignature && signatureArea.SignerType == signerType && signatureArea.SignerNumber == signerNumber)
                    {
                        UnsignedArea = signatureArea;
                        break;
                    }
                }
            }

            // Either there was no current area, it still needs signing, or its signer is done. In
            // all of these cases, fall back to the topmost unsigned area of any signer.
            if (UnsignedArea == null)
            {
                foreach (PageSignature signatureArea in SignatureAreas)
                {
                    if (signatureArea.NeedsSignature)
                    {
                        AddSignatureAreaToSortedList(signatureArea, signatureList);
                    }
                }

                UnsignedArea = GetTopMostSignature(signatureList);
            }

            return UnsignedArea != null;
        }

        public bool IsViewable()
        {
            // Pages with no form, or with a form that has no smart form, are always viewable.
            return Form == null || Form.smartForm == null || Form.smartForm?.showDuringSigning == true;
        }

        /// <summary>
        /// Reads the image from the path
        /// </summary>
        /// <returns>the rendered image</returns>
        public Bitmap GetImage()
        {
            // The image is rendered while the file is open for shared reading, so other readers
            // are not blocked.
            Bitmap image = null;

            using (var filestream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                image = PdfConverter.GetPdfPageImage(filestream, FilePageIndex);

            return image;
        }

        /// <summary>
        /// Uses the Top property of the rectangle, Area, to add it to the sorted list.
        /// </summary>
        /// <param name="signatureArea">A page signature.</param>
        /// <param name="signatureList">A reference of sorted list to add signatureArea, for a page. Signature areas are sorted by Top property of rectangle.</param>
        private void AddSignatureAreaToSortedList(PageSignature signatureArea, SortedList<int, PageSignature> signatureList)
        {
            // Keys must be unique in a SortedList. Areas with equal Top are bumped down by 1 until
            // free, so the one added first sorts first. Two areas at Top 100 get keys 100 and 101.
            int key = signatureArea.Area.Top;

            // In case of the same y location
            while (signatureList.ContainsKey(key))
            {
                key++;
            }

            signatureList.Add(key, signatureArea);
        }

        /// <summary>
        /// Gets the topmost signature area based on the sorted list built from AddSignatureAreaToSortedList.
        /// </summary>
        /// <param name="signatureList">A reference of sorted list for page signatures</param>
        /// <returns>The signature with the minimum y value on a page</returns>
        private PageSignature GetTopMostSignature(SortedList<int, PageSignature> signatureList)
        {
            PageSignature firstSignatureArea = null;

            if (signatureList.Count > 0)
            {
                firstSignatureArea = signatureList.First().Value;

                // Make sure the first y location doesn't have nearest left x which could indicate a bottom left area signature 
                if (signatureList.Count > 1)
                {
                    // Only the second entry is compared; later areas are ignored.
                    var signatureToCheck = signatureList.ElementAt(1).Value;

                    if (signatureToCheck.Area.Left < firstSignatureArea.Area.Left)
                    {
                        // We need to make sure the y values are close as well.
                        // If the height is exactly equal, the first y value in slot 1 will be less than the 
                        //  0'th slot's y value.
                        // However, if the y value of the first slot is greater than second considering a buffer, that means it's a bottom left area signature, so we need to pick out the second one.
                        if ((signatureToCheck.Area.Top - (firstSignatureArea.Area.Height * 0.1)) < firstSignatureArea.Area.Top)
                        {
                            firstSignatureArea = signatureList.ElementAt(1).Value;
                        }
                    }
                }

                // The list is emptied once the choice is made, so it cannot be reused by the
                // caller.
                signatureList.Clear();
            }

            return firstSignatureArea;
        }
        #endregion

        #endregion
    }
}
