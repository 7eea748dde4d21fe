/*
 * Checks a document package before it is put on hold or completed, then builds a serializable
 * model of it and writes that model as Archive.json into a folder named by the package's receipt
 * number under ArchivePath. PreparePackageForHold and PreparePackageForArchive run different sets
 * of Check* validations, which may show modal message boxes through the owner form, and both then
 * call PreparePackage. PreparePackage builds the page and signature model with GetPackageModel.
 * For completion states it also splits the pages into document ranges with GetLastPageInDocument
 * and adds one document per range with AddDocumentToPackageSet. Page attributes are written as
 * schema-carrying DataSet XML by CreatePageAttributes and its helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using selbeVio.Common.FormLibrary;
using selbeVio.Common.FormLibrary.Enumerations;
using selbeVio.Common.FormLibrary.Models;
using static selbeVio.Common.FormLibrary.Signature;
using selbeVio.Common.Utilities;
using Newtonsoft.Json;

namespace selbeVio.eSign
{
    /// <summary>
    /// Holds no package state of its own; every method works on the Package passed in, so one
    /// instance can serve several packages in turn.
    /// </summary>
    class ArchiveTools
    {
        /// <summary>
        /// May be null when the parameterless constructor is used; ShowMessage then returns
        /// DialogResult.None instead of showing a box, which changes how each check that asks a
        /// question turns out.
        /// </summary>
        private readonly MainForm mOwner;

        public ArchiveTools(): this(null)
        {
        }

        public ArchiveTools(MainForm owner)
        {
            mOwner = owner;
        }

        /// <summary>
        /// Per-user queue root; PreparePackage creates one subfolder per receipt number here, so a
        /// package prepared twice with the same receipt number overwrites its earlier Archive.json.
        /// </summary>
        public static string ArchivePath => Path.Combine(EsignEnvironment.LocalAppDataPath, "Package Upload Queue");

        /// <summary>
        /// Hold needs only that all required pages were viewed and that at least one page is
        /// recognized; signatures and required forms are not checked. Returns true only when
        /// Archive.json was written; a cancelled indexing prompt also returns false.
        /// </summary>
        public bool PreparePackageForHold(Package documentPackage)
        {
            bool readyForUpload = false;
            Log.WriteEntry(LogLevel.Verbose, "Enter PreparePackageForHold()");

            if (CheckPagesViewed(documentPackage) && CheckForForms(documentPackage))
            {
                readyForUpload = PreparePackage(documentPackage);
            }
            else
            {
                Log.WriteEntry(LogLevel.Additional, "Package is not ready for hold");
            }

            Log.WriteEntry(LogLevel.Additional, $"Package is ready for upload {readyForUpload}");
            Log.WriteEntry(LogLevel.Verbose, "Exit PreparePackageForHold()");
            return readyForUpload;
        }
              
        /// <summary>
        /// Runs the completion checks in a fixed order and stops at the first failure, so the user
        /// sees at most one error box: signatures, then viewed pages, then leading unrecognized
        /// pages, then missing required forms. The last two may ask Yes/No questions, so the result
        /// can depend on the user's answer.
        /// </summary>
        public bool IsPackageReadyForCompletion(Package documentPackage)
        {
            Log.WriteEntry(LogLevel.Verbose, "Enter IsPackageReadyForCompletion()");
            bool readyForCompletion = CheckSignatures(documentPackage);

            if (readyForCompletion)
            {
                readyForCompletion = CheckPagesViewed(documentPackage);
            }

            if (readyForCompletion)
            {
                readyForCompletion = CheckFirstPageForm(documentPackage);
            }

            if (readyForCompletion)
            {
                readyForCompletion = CheckRequiredForms(documentPackage);
            }

            Log.WriteEntry(LogLevel.Verbose, $"Package is ready for completion {readyForCompletion}");
            Log.WriteEntry(LogLevel.Verbose, "Exit IsPackageReadyForCompletion()");
            return readyForCompletion;
        }

        /// <summary>
        /// Same contract as PreparePackageForHold, but with the stricter completion checks; the
        /// metrics entry marks the start of completion only when those checks pass.
        /// </summary>
        public bool PreparePackageForArchive(Package documentPackage)
        {
            bool readyForUpload = false;

            Log.WriteEntry(LogLevel.Verbose, "Enter PreparePackageForArchive()");

            if (IsPackageReadyForCompletion(documentPackage))
            {
                Log.WriteEntryForMetrics(LogMetricType.StartDocumentComplete, LogLevel.Verbose, "Preparing package");
                readyForUpload = PreparePackage(documentPackage);
            }
            else
            {
                Log.WriteEntry(LogLevel.Additional, "Package is not ready for completion");
            }

            Log.WriteEntry(LogLevel.Additional, $"Package is ready for upload {readyForUpload}");
            Log.WriteEntry(LogLevel.Verbose, "Exit PreparePackageForArchive()");
            return readyForUpload;
        }

        /// <summary>
        /// Writes the archive only after indexing is either not needed or confirmed with OK; any
        /// exception removes the partly built folder and is rethrown to the caller, so a failure
        /// never leaves a half-written queue entry behind on purpose.
        /// </summary>
        private bool PreparePackage(Package documentPackage)
        {
            bool readyForUpload = false;
            // Receipt number becomes a folder name as it is, so it must be a valid path segment.
            string documentFolder = Path.Combine(ArchivePath, documentPackage.Status.ReceiptNumber);

            Log.WriteEntry(LogLevel.Verbose, "Enter PreparePackage()");
            Log.WriteEntry(LogLevel.Additional, $"Receipt number is {documentPackage.Status.ReceiptNumber}");
            
            Log.WriteEntry(LogLevel.Additional, $"Status is {documentPackage.Status.State}");

            try
            {
                Log.WriteEntryForMetrics(LogMetricType.StartIndexing, LogLevel.Additional, "Begin Indexing...");
                var document = new IndexingBox(documentPackage);

                // Short-circuit means the indexing dialog is shown only when the IndexingBox
                // reports it needs a prompt; that path calls mOwner directly, so it needs an owner
                // form.
                if (!document.NeedToPrompt || mOwner.ShowModalIndexingBox(document) == DialogResult.OK)
                {
                    Log.WriteEntryForMetrics(LogMetricType.EndIndexing, LogLevel.Verbose, "End Indexing");
                    // The package records its archive folder before the model is built, so code
                    // reached from GetPackageModel can already see where the archive goes.
                    Directory.CreateDirectory(documentFolder);
                    documentPackage.ArchivePath = documentFolder;

                    var packageModel = GetPackageModel(documentPackage);
                    int startPageIndex = 1;
                    int nextPageIndex = 0;

                    // Only the two completion states split pages into documents; a package being
                    // held gets just the page model and the whole package bytes. Example: a three
                    // page package in ReadyForCompletion has null fileBytes and one or more
                    // documents, while a held one has fileBytes and an empty document list.
                    if (documentPackage.Status.State == PackageStatus.PackageStates.ReadyForCompletion ||
                        documentPackage.Status.State == PackageStatus.PackageStates.ReadyToCreateOLEPackage)
                    {
                        //We start looking for a pagenumber to set as the start of a document set to archive
                        for (int i = 1; i <= documentPackage.TotalPages; i++)
                        {
                            if (documentPackage.Pages.ContainsKey(i) && documentPackage.Pages[i].Form == null)
                            {
                                //if this page is not part of a document, it is a cover page, start looking at the next index
                                startPageIndex++;
                            }
                            else break;//we set the firstPageIndex to the first page that is assigned to an initial form
                        }

                        // nextPageIndex starts at 0, so the loop runs at least once whenever
                        // TotalPages is positive. Example with five pages where pages 1 and 2 have
                        // no form, 3 and 4 are one document and 5 another: startPageIndex is 3,
                        // the first pass adds 3..4, the second adds 5..5, and nextPageIndex 5 ends
                        // the loop.
                        while (nextPageIndex < documentPackage.TotalPages) //Keep going until the end of the pages dictionary
                        {
                            //we need to find a range of indexes as a document set to archive
                            nextPageIndex = GetLastPageInDocument(startPageIndex, documentPackage.Pages);
                            AddDocumentToPackageSet(documentPackage, packageModel, startPageIndex, nextPageIndex);
                            startPageIndex = nextPageIndex + 1;
                        }

                        // Must run after the document loop, because AddDocumentToPackageSet looks
                        // up the start page's model for its attributes.
                        RemoveCoverPages(packageModel, documentPackage);
                    }

                    // Archive.json is written only once the whole model, including any document
                    // files, has been built without error.
                    var packageStr = JsonConvert.SerializeObject(packageModel, Formatting.Indented);
                    File.WriteAllText(Path.Combine(documentFolder, "Archive.json"), packageStr);
                    readyForUpload = true;
                }
                else
                {
                    Log.WriteEntry(LogLevel.Additional, "Indexing was cancelled");
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Exception in PreparePackage()");
                
                //documentFolder folder may be created before the exception is thrown
                //delete the upload folder if one was created
                if (Directory.Exists(documentFolder))
                {
                    try
                    {
                        Directory.Delete(documentFolder, true);
                    }
                    catch (Exception)
                    {
                        Log.WriteEntry(LogLevel.Verbose, "Unable to delete archive directory: " + ex.Message);
                    }
                }
                // Bare throw keeps the original stack trace for the caller.
                throw;
            }

            Log.WriteEntry(LogLevel.Verbose, "Exit PreparePackage()");
            return readyForUpload;
        }

        /// <summary>
        /// Builds one PageModel per page in the package's dictionary, whatever the package state,
        /// with local signatures listed before remote ones. Whole package bytes are left out only
        /// in the ReadyForCompletion state, where the per-document files built later carry the
        /// content instead.
        /// </summary>
        private PackageModel GetPackageModel(Package package)
        {
            Log.WriteEntry(LogLevel.Verbose, "Enter GetPackageModel()");
            var model = new PackageModel
            {
                id = package.PackageID,
                formSetId = package.FormSetClass.id,
                formSetName = package.FormSetClass.name,
                receiptNumber = package.Status.ReceiptNumber,
                status = package.Status.State,
                statusDescription = package.Status.State.ToString(),
                clientId = Properties.Settings.Default.ClientID,
                oleProfileId = package.FormSetClass.oleProfile,
                workflowPlanId = package.FormSetClass.workflowPlan,
                fileBytes = package.Status.State == PackageStatus.PackageStates.ReadyForCompletion ? null : package.GetPackageFileBytes()
            };

            foreach (var page in package.Pages.Values)
            {
                bool isUnknownPage = (page.Form == null);

                // Truncating cast, so a horizontal resolution of 299.9 becomes 299; vertical
                // resolution is not recorded.
                var pageModel = new PageModel
                {
                    number = page.PageNumber,
                    beginDocument = !isUnknownPage && page.Form.beginNewDocument,
                    dpi = (int)page.HorizontalResolution,
                };

                if (!isUnknownPage)
                {
                    //For all pages in a document, include as attributes all indexed values on any page.
                    //The attribute values are collated separately in OLE.
                    pageModel.attributes = CreatePageAttributes(page);
                    pageModel.formId = page.Form.id;
                }

                // Signature ids restart at 1 on each page and run on from local into remote
                // signatures: a page with two local areas and one remote signature gets ids 1, 2
                // and 3.
                int id = 1;
                foreach (var signature in page.SignatureAreas)
                {
                    // Unsigned areas get a null signedDate so no placeholder date is serialized;
                    // every other status carries the area's SignedDate.
                    var signatureModel = new SignatureModel
                    {
                        id = id,
                        status = signature.SignedStatus,
                        area = signature.Area,
                        image = signature.ImageBytes,
                        type = signature.SignerType,
                        signerNumber = signature.SignerNumber,
                        signedDate = signature.SignedStatus == PageSignature.SignedStatusEnum.Unsigned ? (DateTime?)null : signature.SignedDate,
                        showDateStamp = signature.ShowDateSigned,
                        zoneSetting = signature.ZoneSetting,
                        systemType = signature.SignatureSystemType,
                        biometrics = signature.SignatureString
                    };

                    pageModel.signatures.Add(signatureModel);

                    id++;
                }

                foreach (var remoteSignature in page.RemoteSignatures)
                {
                    // Remote entries carry the signer's name and email but no image, biometrics or
                    // date, and their status is None because signing happens elsewhere.
                    var remoteSignatureModel = new SignatureModel
                    {
                        id = id,
                        status = PageSignature.SignedStatusEnum.None,
                        area = remoteSignature.Area,
                        type = remoteSignature.SignerType,
                        signerNumber = remoteSignature.SignerNumber,
                        showDateStamp = false,
                        systemType = SignatureAcquisition.Common.SystemType.Remote,
                        firstName = remoteSignature.FirstName,
                        lastName = remoteSignature.LastName,
                        email = remoteSignature.Email
                    };

                    // && binds tighter than ||, so the test is (Unspecified and the form set
                    // allows skipping) or explicitly Optional. Example: Unspecified with
                    // allowSignatureSkip false gives Required; Optional gives Optional whatever
                    // the form set says.
                    if (remoteSignature.ZoneSetting == SignatureZoneSetting.Unspecified &&
                            package.FormSetClass.allowSignatureSkip ||
                        remoteSignature.ZoneSetting == SignatureZoneSetting.Optional)
                    {
                        remoteSignatureModel.zoneSetting = SignatureZoneSetting.Optional;
                    }
                    else
                    {
                        remoteSignatureModel.zoneSetting = SignatureZoneSetting.Required;
                    }

                    pageModel.signatures.Add(remoteSignatureModel);

                    id++;
                }

                model.pages.Add(pageModel);
            }

            Log.WriteEntry(LogLevel.Verbose, "Exit GetPackageModel()");
            return model;
        }
        /// <summary>
        /// Returns the last page number of the document that begins at startIndex. Pages with no
        /// form are absorbed into the current document, and a document ends just before a page that
        /// starts a new document or has a different document type. Page keys must run from 1 to
        /// Count without gaps, because the indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        private int GetLastPageInDocument(int startIndex, ConcurrentDictionary<int, Page> PagesToArchive)
        {
            long FirstDocumentTypeId = 0;

            Log.WriteEntry(LogLevel.Verbose, "Enter GetLastPageInDocument()");

            // Single-page packages return page 1 directly, whatever startIndex is.
            if (PagesToArchive.Count == 1)
            {
                return 1;
            }

            // An unrecognized start page leaves the type id at 0, so the first recognized page
            // after it counts as a type change and closes the range.
            if (PagesToArchive[startIndex].Form != null)
            {
                FirstDocumentTypeId = PagesToArchive[startIndex].Form.documentTypeId;
            }

            int i = startIndex;
            // Example: page 3 is type 7 with beginNewDocument, page 4 is type 7, page 5 is type 9;
            // page 3 is skipped because i equals startIndex, page 4 matches, and page 5 breaks
            // with i stepped back to 4.
            for (; i <= PagesToArchive.Count; i++)
            {
                var page = PagesToArchive[i];
                if (page.Form != null)
                {
                    //look through the pages until we find a new document type or new document started
                    if (page.Form.beginNewDocument || FirstDocumentTypeId != page.Form.documentTypeId)
                    {
                        if (startIndex != i)
                        {
                            i--; //since we are starting a new document, we need to subtract 1 from the num of pages
                            break;//we found the first page of a new document
                        }
                        //this page is the first page of a document - so we need to keep going until we find the last page of the document
                        //or it happens to be the first page of another new docuemnt
                    }
                }
            }

            // When no boundary is found the loop leaves i at Count + 1, so it is pulled back to
            // the last page.
            if (i > PagesToArchive.Count)
            {
                i = PagesToArchive.Count; //Since the document is over, we need to limit this page to the total pages
            }

            Log.WriteEntry(LogLevel.Additional, $"Last page is {i}");
            Log.WriteEntry(LogLevel.Verbose, "Exit GetLastPageInDocument()");
            return i;
        }

        /// <summary>
        /// Adds one PackageDocumentModel for the page range, but only when at least one page in the
        /// range is archived and the range's first page has a form; otherwise the range is logged
        /// and skipped, and no document number is used up.
        /// </summary>
        private void AddDocumentToPackageSet(Package documentPackage, PackageModel model, int startPageIndex, int endPageIndex)
        {
            Log.WriteEntry(LogLevel.Verbose, "Enter AddDocumentToPackageSet()");
            Log.WriteEntry(LogLevel.Additional, $"Start page is {startPageIndex}, end page is {endPageIndex}");

            // Holds dictionary keys, not PageModel numbers, so only the archived pages of the
            // range are passed to the signature overlay.
            var archivePageNumbers = CheckArchivePages(documentPackage.Pages, startPageIndex, endPageIndex);

            if (archivePageNumbers.Count > 0)
            {
                var startPage = documentPackage.Pages[startPageIndex];
                FormSetFormModel form = startPage.Form;

                if (form != null)
                {
                    int signatureCount = 0;
                    int signaturesCompleted = 0;
                    SetDocumentSignatureStatus(ref signatureCount, ref signaturesCompleted, documentPackage.Pages, startPageIndex, endPageIndex);
                    // Attributes for the whole document come from its first page's model, which is
                    // null when that page had no non-empty attribute values.
                    var pageModel = model.pages.FirstOrDefault(p => p.number == startPage.PageNumber);

                    // Characters that are invalid in file names become dashes, e.g. a display name
                    // of "Tax/Form" gives "Tax-Form.pdf".
                    var fileName = string.Join("-", form.documentTypeDisplayName.Split(Path.GetInvalidFileNameChars()));

                    // documentNumber is the 1-based position in model.documents, so the numbers
                    // follow the order in which ranges are added.
                    var document = new PackageDocumentModel
                    {
                        documentNumber = model.documents.Count + 1,
                        applicationId = form.applicationId,
                        documentType = form.documentTypeDisplayName,
                        documentTypeId = form.documentTypeId,
                        title = form.documentTypeDisplayName,
                        signatureCount = signatureCount,
                        signaturesCompleted = signaturesCompleted,
                        fileName = fileName + ".pdf",
                        attributes = pageModel?.attributes
                    };

                    // The package file is opened read-only with shared read access, so other
                    // readers are not locked out while the overlay is built.
                    using (var fileStream = documentPackage.GetPackageStream(FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        document.file = ImageTools.OverlayAndAttachSignatures(fileStream.UnderlyingStream, documentPackage.Pages, archivePageNumbers);
                        fileStream.Close();
                    }

                    model.documents.Add(document);
                    Log.WriteEntry(LogLevel.Additional, "Document added");
                }
                else
                {
                    Log.WriteEntry(LogLevel.Additional, "First page of the document is not assigned to a form");
                }
            }
            else
            {
                Log.WriteEntry(LogLevel.Additional, "Document bytes were not added.  All pages are set to be excluded from the document.");
            }

            Log.WriteEntry(LogLevel.Verbose, "Exit AddDocumentToPackageSet()");
        }

        /// <summary>
        /// Counts signature areas only on pages that are archived or have no form, matching the
        /// pages chosen by CheckArchivePages; remote signatures are not counted. Example: two such
        /// pages with two areas and one area, one of them still needing a signature, give
        /// signatureCount 3 and signaturesCompleted 2.
        /// </summary>
        private void SetDocumentSignatureStatus(ref int signatureCount, ref int signaturesCompleted, ConcurrentDictionary<int, Page> PagesToArchive, int startPageIndex, int endPageIndex)
        {
            Log.WriteEntry(LogLevel.Verbose, "Enter SetDocumentSignatureStatus()");

            for (int i = startPageIndex; i <= endPageIndex; i++)
            {
                var page = PagesToArchive[i];
                if (page.Form == null || page.Form.archive)
                {
                    signatureCount += (page.SignatureAreas.Count);
                    foreach (var signatureArea in page.SignatureAreas)
                    {
                        if (!signatureArea.NeedsSignature)
                        {
                            signaturesCompleted++;
                        }
                    }
                }
            }

            Log.WriteEntry(LogLevel.Additional, $"Signature count is {signatureCount}");
            Log.WriteEntry(LogLevel.Additional, $"Signatures completed is {signaturesCompleted}");

            Log.WriteEntry(LogLevel.Verbose, "Exit SetDocumentSignatureStatus()");
        }

        /// <summary>
        /// A page is archived when it has no form or its form's archive flag is set; pages of forms
        /// marked not to archive are dropped from the document file.
        /// </summary>
        private List<int> CheckArchivePages(ConcurrentDictionary<int, Page> PagesToArchive, int startPageIndex, int endPageIndex)
        {
            var pageNumbers = new List<int>();
            Log.WriteEntry(LogLevel.Verbose, "Enter CheckArchivePages()");

            for (int i = startPageIndex; i <= endPageIndex; i++)
            {
                var page = PagesToArchive[i];
                if (page.Form == null || page.Form.archive)
                {
                    pageNumbers.Add(i);
                }
                else
                {
                    Log.WriteEntry(LogLevel.Additional, $"Excluding page {page.PageNumber} from the archive");
                }
            }

            Log.WriteEntry(LogLevel.Verbose, "Exit CheckArchivePages()");
            return pageNumbers;
        }

        /// <summary>
        /// Sometimes a cover page will be classified incorrectly and become an unknown page.  If it becomes an unknwon
        /// page, then it won't be archived, but it will likely be added as the start page of the previous document, so
        /// we just need to make sure the cover page isn't still included in the package
        /// </summary>
        /// <param name="packageModel"></param>
        /// <param name="package"></param>
        private void RemoveCoverPages(PackageModel packageModel, Package package)
        {
            // Nothing to filter when either side has no pages.
            if (packageModel?.pages == null || package?.Pages == null)
                return;

            // Matches by PageNumber, so a page is removed from the model whenever its form says
            // not to archive, even if it was counted inside a document range.
            var removePageNumbers = package.Pages.Values
                .Where(p => p.Form != null && !p.Form.archive)
                .Select(p => p.PageNumber)
                .ToHashSet();

            packageModel.pages.RemoveAll(pm => removePageNumbers.Contains(pm.number));
        }

        /// <summary>
        /// Returns null, not an empty string, when the page has no form or none of its attributes
        /// has a value. Each attribute becomes one DataTable named by its column name, with one
        /// column of the same name and one row per value.
        /// </summary>
        private string CreatePageAttributes(Page archivePage)
        {
            DataSet attributeSet = null;
            string xmlStr = null;

            Log.WriteEntry(LogLevel.Verbose, "Enter CreateAttributeDataset()");

            if (archivePage.Form != null)
            {
                attributeSet = new DataSet();

                foreach (var attribute in archivePage.Form.attributes)
                {
                    if (!string.IsNullOrEmpty(attribute.dataValue))
                    {
                        Log.WriteEntry(LogLevel.Max, "Setting attribute: " + attribute.displayName);
                        var attCol = AddAttributeDataColumn(attributeSet, attribute);

                        // Multi-value attributes get one row per value from GetMultiValues; an
                        // attribute not marked multi-value, or one that yields no values, gets a
                        // single row with its cleaned whole value instead.
                        string[] attArray = AttributeHelper.GetMultiValues(attribute.dataValue);

                        if (attribute.multiValue && attArray.Length > 0)
                        {
                            foreach (var attVal in attArray)
                            {
                                AddAttributeValue(attributeSet.Tables[attCol.ColumnName], attribute.dataType, attribute.required, attVal);
                            }
                        }
                        else
                        {
                            AttributeHelper.CleanAttribute(attribute);
                            AddAttributeValue(attributeSet.Tables[attCol.ColumnName], attribute.dataType, attribute.required, attribute.dataValue);
                        }
                        Log.WriteEntry(LogLevel.Max, "Attribute set");
                    }
                }
            }

            // An attribute set with no tables is treated the same as having no form, so callers
            // only need to check for null.
            if (attributeSet != null && attributeSet.Tables.Count > 0)
            {
                Log.WriteEntry(LogLevel.Additional, "Saving attributes...");
                using (var sw = new StringWriter())
                {
                    // WriteSchema embeds the column types in the XML, so decimal and DateTime
                    // values can be read back with their types.
                    attributeSet.WriteXml(sw, XmlWriteMode.WriteSchema);

                    xmlStr = sw.ToString();
                }
            }
            else
            {
                Log.WriteEntry(LogLevel.Additional, "Page does not contain attributes");
            }

            Log.WriteEntry(LogLevel.Verbose, "Exit CreateAttributeDataset()");
            return xmlStr;
        }

        /// <summary>
        /// Reuses the table when two attributes share a column name, so their values end up as
        /// extra rows in one table. The column type follows the first attribute's data type only.
        /// </summary>
        private DataColumn AddAttributeDataColumn(DataSet attributeSet, FormAttributeModel attribute)
        {
            var attColName = attribute.columnName;
            DataColumn attCol;

            if (!attributeSet.Tables.Contains(attColName))
            {
                var table = attributeSet.Tables.Add(attColName);

                switch (attribute.dataType)
                {
                    case (AttributeDataType.Currency):
                    case (AttributeDataType.Numeric):
                        attCol = table.Columns.Add(attColName, typeof(decimal));
                        break;
                    case (AttributeDataType.Date):
                        attCol = table.Columns.Add(attColName, typeof(DateTime));
                        break;
                    default:
                        attCol = table.Columns.Add(attColName, typeof(string));
                        break;
                }
            }
            else
            {
                attCol = attributeSet.Tables[attColName].Columns[attColName];
            }

            return attCol;
        }

        /// <summary>
        /// Adds exactly one row per call, so the row count of a table equals the number of values
        /// written for that column.
        /// </summary>
        private void AddAttributeValue(DataTable table, AttributeDataType attributeType, bool required, string value)
        {
            switch (attributeType)
            {
                case (AttributeDataType.Currency):
                case (AttributeDataType.Numeric):

                    // NumberStyles.Currency in the current culture accepts symbols, grouping and
                    // parentheses: under en-US "$1,234.50" gives 1234.50 and "(5)" gives -5.
                    if (decimal.TryParse(value, NumberStyles.Currency, CultureInfo.CurrentCulture, out decimal decimalValue))
                    {
                        table.Rows.Add(decimalValue);
                        Log.WriteEntry(LogLevel.Max, "Attribute value set to: " + decimalValue.ToString());
                    }
                    else if (required)
                    {
                        // A required numeric field that fails to parse is stored as 0 rather than
                        // left empty.
                        table.Rows.Add(0);
                        Log.WriteEntry(LogLevel.Max, "Attribute value set to: 0 (attribute is required but value is null");
                    }
                    else
                    {
                        table.Rows.Add(DBNull.Value);
                        Log.WriteEntry(LogLevel.Max, "Attribute value set to: 'DBNull'");
                    }
                    break;

                case (AttributeDataType.Date):
                    // Parsed in the current culture and stored as UTC; an unparseable date becomes
                    // DBNull even when the attribute is required.
                    if (DateTime.TryParse(value, out DateTime dateValue))
                    {
                        table.Rows.Add(dateValue.ToUniversalTime());
                        Log.WriteEntry(LogLevel.Max, "Attribute value set to: " + dateValue.ToString());
                    }
                    else
                    {
                        table.Rows.Add(DBNull.Value);
                        Log.WriteEntry(LogLevel.Max, "Attribute value set to: 'DBNull'");
                    }
                    break;

                default:
                    // Text values are trimmed before storing, while the log shows the untrimmed
                    // value.
                    table.Rows.Add(value.Trim());
                    Log.WriteEntry(LogLevel.Max, "Attribute value set to: " + value);
                    break;
            }
        }

        /// <summary>
        /// Busy-waits on the VB Timer, the seconds elapsed since midnight, so the calling thread
        /// and one core stay busy for the whole wait.
        /// </summary>
        internal static void WasteTime(double Seconds)
        {
            double Wait = Microsoft.VisualBasic.DateAndTime.Timer + Seconds;
            do
            {
            } while (Microsoft.VisualBasic.DateAndTime.Timer < Wait);
        }

        /// <summary>
        /// Fails only when the form set demands that all pages be viewed and unread pages remain;
        /// the wording of the error depends on whether the package is being completed or put on
        /// hold.
        /// </summary>
        private bool CheckPagesViewed(Package documentPackage)
        {
            Log.WriteEntry(LogLevel.Verbose, "Enter CheckPagesViewed()");

            if ((documentPackage.FormSetClass.viewAllPages == true) && documentPackage.GetUnreadPages().Count() > 0)
            {
                string message;

                if (documentPackage.Status.State == PackageStatus.PackageStates.ReadyForCompletion ||
                    documentPackage.Status.State == PackageStatus.PackageStates.ReadyToCreateOLEPackage)
                {
                    message = "All pages must be viewed before the document package can be completed.";
                }
                else
                {
                    message = "All pages must be viewed before the document package can be placed on hold.";
                }

                Log.WriteEntry(LogLevel.Additional, message);
                ShowMessage(message, "View Pages", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }

            Log.WriteEntry(LogLevel.Verbose, "Exit CheckPagesViewed()");
            return true;

        }

        /// <summary>
        /// Relies on the package to decide whether every signature area is signed; on failure it
        /// shows an error box and stops the completion checks.
        /// </summary>
        private bool CheckSignatures(Package documentPackage)
        {
            Log.WriteEntry(LogLevel.Verbose, "Enter CheckSignatures()");
            if (!documentPackage.AllAreasSigned())
            {
                Log.WriteEntry(LogLevel.Additional, "Missing signatures");
                ShowMessage("All signature areas must be signed before the document package can be completed.", "Missing Signatures", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
            Log.WriteEntry(LogLevel.Verbose, "Exit CheckSignatures()");
            return true;
        }

        /// <summary>
        /// Counts the unrecognized pages at the front of the package and stops at the first page
        /// that is recognized or missing from the dictionary. Recognized pages later in the package
        /// do not count here.
        /// </summary>
        private bool CheckFirstPageForm(Package documentPackage)
        {
            bool result = true;

            int unknownPageCount = 0;
            string message = string.Empty;
            Log.WriteEntry(LogLevel.Verbose, "Enter CheckFirstPageForm()");

            for (int i = 1; i <= documentPackage.TotalPages; i++)
            {
                if (documentPackage.Pages.ContainsKey(i) && documentPackage.Pages[i].Form == null)
                {
                    unknownPageCount++;
                }
                else
                {
                    break;
                }
            }

            // An empty package also fails here, because 0 leading unknown pages equals a
            // TotalPages of 0.
            if (unknownPageCount == documentPackage.TotalPages)
            {
                Log.WriteEntry(LogLevel.Additional, "The package can't be completed because there are no recognized documents.");
                ShowMessage("The package can't be completed because there are no recognized documents.", "Unrecognized Documents", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                result = false;
            }
            else if (unknownPageCount == 1)
            {
                // Example: in a six page package where pages 1 and 2 have no form, the count is 2
                // and the plural message says "The first 2 pages".
                message = "The first page was not recognized. It will be discarded and not archived."
                            + Environment.NewLine + "Would you like to continue with the recognized documents?";
            }
            else if (unknownPageCount > 1)
            {
                message = $"The first {unknownPageCount} pages were not recognized. They will be discarded and not archived."
                            + Environment.NewLine + "Would you like to continue with the recognized documents?";
            }

            if (!string.IsNullOrEmpty(message))
            {
                Log.WriteEntry(LogLevel.Additional, message);
            }

            // No is the default button, so a user who just presses Enter stays at the safe
            // choice; only Yes continues, and Cancel or closing the box stops as No does.
            if (!string.IsNullOrEmpty(message) && ShowMessage(message, "Unrecognized Documents", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                result = false;
            }

            Log.WriteEntry(LogLevel.Verbose, "Exit CheckFirstPageForm()");
            return result;
        }

        /// <summary>
        /// Walks the pages in dictionary enumeration order, counting unrecognized pages until the
        /// first recognized one; the package fails only when that count reaches TotalPages, i.e. no
        /// page was recognized.
        /// </summary>
        private bool CheckForForms(Package documentPackage)
        {
            int unknownPageCount = 0;
            Log.WriteEntry(LogLevel.Verbose, "Enter CheckForForms()");

            //Check for at least one recognized page
            foreach (var page in documentPackage.Pages.Values)
            {
                if (page.Form != null)
                {
                    break;
                }
                unknownPageCount++;
            }

            // An empty package fails, since 0 equals a TotalPages of 0.
            if (unknownPageCount == documentPackage.TotalPages)
            {
                Log.WriteEntry(LogLevel.Additional, "No documents were recognized");
                ShowMessage("The package can't be placed on hold because there are no recognized documents.", "Unrecognized Documents", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }

            Log.WriteEntry(LogLevel.Verbose, "Exit CheckForForms()");
            return true;
        }

        /// <summary>
        /// Lists each missing required form by name and document type and asks whether to continue.
        /// Only an explicit No stops completion; without an owner form ShowMessage returns None, so
        /// this check passes.
        /// </summary>
        private bool CheckRequiredForms(Package documentPackage)
        {
            Log.WriteEntry(LogLevel.Verbose, "Enter CheckRequiredForms()");
            List<FormSetFormModel> missingRequiredForms = GetMissingRequiredForms(documentPackage.Pages, documentPackage.FormSetClass.Forms);

            if (missingRequiredForms.Count > 0)
            {
                StringBuilder message = new StringBuilder();
                message.Append("Would you like to continue with the following missing documents?");
                message.Append(Environment.NewLine);

                foreach (var form in missingRequiredForms)
                {
                    message.Append(form.name);
                    message.Append(", ");
                    message.Append(form.documentTypeDisplayName);
                    message.Append(Environment.NewLine);
                }

                missingRequiredForms.Clear();
                Log.WriteEntry(LogLevel.Additional, message.ToString());

                if (ShowMessage(message.ToString(), "Missing Documents", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    return false;
                }
            }
            Log.WriteEntry(LogLevel.Verbose, "Exit CheckRequiredForms()");
            return true;
        }

        /// <summary>
        /// Works on a copy filtered to required forms, so the form set's own list is left
        /// unchanged. Each recognized page removes at most one entry with its form id, and the scan
        /// stops early once nothing is missing.
        /// </summary>
        public List<FormSetFormModel> GetMissingRequiredForms(ConcurrentDictionary<int, Page> pagesToArchive, List<FormSetFormModel> forms)
        {
            Log.WriteEntry(LogLevel.Verbose, "Enter GetMissingRequiredForms()");
            List<FormSetFormModel> missingRequiredForms = forms.Where(f => f.required).ToList();

            foreach (KeyValuePair<int, Page> PageEntry in pagesToArchive)
            {
                if (PageEntry.Value.Form != null)
                {
                    var formModel = missingRequiredForms.FirstOrDefault(f => (f.id == PageEntry.Value.Form.id));
                    if (formModel != null)
                        missingRequiredForms.Remove(formModel);

                    if (missingRequiredForms.Count == 0)
                    {
                        break;  //Everything found!
                    }
                }
            }

            Log.WriteEntry(LogLevel.Verbose, "Exit GetMissingRequiredForms()");
            return missingRequiredForms;
        }

        /// <summary>
        /// Single point for all user prompts; callers compare the result against Yes or No, so the
        /// None returned without an owner counts as neither.
        /// </summary>
        private DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            if (mOwner != null)
            {
                return mOwner.ShowModalMessageBox(text, caption, buttons, icon, defaultButton);
            }
            return DialogResult.None;
        }
    }

}
