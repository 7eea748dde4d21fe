/*
 * Decides which configured document forms a scanned page matches, and whether a PDF package
 * contains a key form. DetermineFormset renders the first pages of the package one at a time,
 * reads barcodes once per page and caches them in the package model, then passes each page to
 * MatchPageToForm. MatchPageToForm runs up to three checks per form, from cheapest to most costly:
 * page position, barcode content through a lazily created BarcodeAnalyzer, and template
 * correlation through a lazily created CorrelationRecognition. Progress goes out through the
 * WriteToLog event, at level 2 for method entry and exit and level 3 for details.
 */
using selbeVio.Common.BarcodeAnalysis;
using selbeVio.Common.BarcodeProcessing;
using selbeVio.Common.FormLibrary.Enumerations;
using selbeVio.Common.FormLibrary.Models;
using selbeVio.Common.ImageProcessing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using static selbeVio.Common.FormsProcessing.CorrelationRecognition;
using static selbeVio.Common.FormsProcessing.FormsRecognition;

namespace selbeVio.Common.FormsProcessing
{
    public class FormsRecognition
    {
        #region --Enumerations/Delegates--

        public enum SearchPage
        {
            PreviousPage,
            CurrentPage,
            NextPage
        }

        /// <summary>
        /// Level 2 marks entering or leaving a method; level 3 carries match details.
        /// </summary>
        public delegate void WriteToLogEventHandler(int level, string message);

        #endregion

        #region --Events--

        /// <summary>
        /// Stays null when nobody subscribes, so every raise goes through ?.Invoke.
        /// </summary>
        public event WriteToLogEventHandler WriteToLog;

        #endregion

        #region --Constructors--

        public FormsRecognition() : this(null){}

        /// <summary>
        /// The formats may be null; TryBarcode then rejects every form that relies on barcodes.
        /// </summary>
        public FormsRecognition(List<BarcodeFormatModel> barcodeFormats)
        {
            mBarcodeFormats = barcodeFormats;
            CorrelationSettings = new CorrelationSettings();
        }
        #endregion

        #region --Properties--

        public CorrelationSettings CorrelationSettings { get; set; }

        private BarcodeAnalyzer BarcodeAnalyzer
        {
            get
            {
                if (mBarcodeAnalyzer == null) { mBarcodeAnalyzer = new BarcodeAnalyzer(); }

                return mBarcodeAnalyzer;
            }
        }

        /// <summary>
        /// Built on first use from the CorrelationSettings values at that moment; because the
        /// constructor copies them, replacing or editing CorrelationSettings afterwards has no
        /// effect on it.
        /// </summary>
        private CorrelationRecognition ImageRecognition
        {
            get
            {
                if (mImageRecognition == null) { mImageRecognition = new CorrelationRecognition(CorrelationSettings); }

                return mImageRecognition;
            }
        }

        #endregion

        #region --Public Methods--

        /// <summary>
        /// pageNumber is a zero-based page index. Only Document forms are considered, and more than
        /// one form can match the same page. Each check runs only if the one before it passed, so
        /// costly correlation is skipped for forms already ruled out by page order or barcode.
        /// </summary>
        public List<FormSetFormModel> MatchPageToForm(List<FormSetFormModel> forms, Bitmap pageImage,
            int pageNumber,
            List<ReadResultModel> pageBarcodes)
        {
            List<FormSetFormModel> formMatchs = new List<FormSetFormModel>();

            WriteToLog?.Invoke(2, "Enter MatchPageToForm");

            foreach (FormSetFormModel form in forms.Where(f => f.formType == FormType.Document))
            {
                // Each Try method passes when its own criterion is not configured, so a form with
                // none of the three would match every page; such forms are skipped.
                if (form.useBarcodeRecognition == false && form.pageMarks.Count <= 0 && !(form.pageOrderNumber > 0))
                {
                    continue;
                }

                bool match = TryPageOrder(form, pageNumber);
                if (match) { match = TryBarcode(form, pageBarcodes); }
                if (match) { match = TryCorrelation(form, pageImage); }

                if (match)
                {
                    formMatchs.Add(form);
                }
            }
            
            bool found = formMatchs.Count > 0;

            WriteToLog?.Invoke(3, string.Format("Found matching forms {0}: {1} for page {2}", found, string.Join(",", formMatchs.Select(f => f.name)), pageNumber));

            WriteToLog?.Invoke(2, "Exit MatchPageToForm");

            return formMatchs;
        }


        /// <summary>
        /// Returns true as soon as any key form matches one of the scanned pages; pages after that
        /// are not rendered.
        /// </summary>
        public bool DetermineFormset(List<FormSetFormModel> keyForms, int keyFormDepth, DetermineFormSetPackageModel formSetPackageModel)
        {   
            bool foundKeyForm = false;
            if (keyForms?.Count > 0)
            {
                BarcodeReader barcodeReader = new BarcodeReader();
                barcodeReader.ConfigureReaderFromFormats(mBarcodeFormats);

                // A depth of 0, or one past the last page, means every page is scanned. For
                // example, with 5 pages, depth 0 or 7 becomes 4 (indexes 0 to 4), while depth 2
                // scans indexes 0 to 2. A negative depth, or a page count of 0, scans nothing.
                if (keyFormDepth == 0 | keyFormDepth > formSetPackageModel.pageCount - 1)
                {
                    keyFormDepth = formSetPackageModel.pageCount - 1;
                }

                int countOfFormsUsingBarcodes = keyForms.Count(f => f.useBarcodeRecognition);
                for (int pageIndex = 0; pageIndex <= keyFormDepth; pageIndex++)
                {
                    // Pages are rendered one by one and each bitmap is disposed before the next,
                    // so only one page image is held at a time.
                    using (Bitmap inputImage = PdfConverter.GetPdfPageImage(formSetPackageModel.packageStream, pageIndex))
                    {
                        if (inputImage != null)
                        {
                            List<ReadResultModel> results = null;
                            // Barcodes are read only if some key form uses them; otherwise results
                            // stays null, which TryBarcode accepts for forms that do not use
                            // barcodes.
                            if (countOfFormsUsingBarcodes > 0)
                            {
                                // Reuses barcodes cached by an earlier pass over this package; the
                                // cache key is the page index plus one.
                                if (!formSetPackageModel.pageBarcodes.ContainsKey(pageIndex + 1))
                                {
                                    results = barcodeReader.Read(inputImage);
                                    formSetPackageModel.pageBarcodes.Add(pageIndex + 1, results);
                                }
                                else
                                {
                                    results = formSetPackageModel.pageBarcodes[pageIndex + 1];
                                }
                            }

                            if (MatchPageToForm(keyForms, inputImage, pageIndex, results).Count > 0)
                            {
                                foundKeyForm = true;
                                break;
                            }
                        }
                    }
                }
            }

            return foundKeyForm;
        }


        #endregion

        #region --Private Methods--

        /// <summary>
        /// pageOrderNumber is 1-based, and 0 or less means no position rule; for example,
        /// pageOrderNumber 2 matches only file index 1.
        /// </summary>
        private bool TryPageOrder(FormSetFormModel formToTry, int filePageIndex)
        {
            return formToTry.pageOrderNumber > 0 ? (filePageIndex + 1 == formToTry.pageOrderNumber) : true;
        }

        /// <summary>
        /// A barcode form matches when any barcode on the page resolves to a known format whose
        /// document type equals the form's, and that format either carries no page number or
        /// carries the form's barcodePageNumber. The first such barcode ends the scan.
        /// </summary>
        private bool TryBarcode(FormSetFormModel formToTry, List<ReadResultModel> pageBarcodes)
        {   
            WriteToLog?.Invoke(2, "Enter TryBarcode");

            WriteToLog?.Invoke(3, "Looking at form " + formToTry.name);

            bool match = false;

            if (formToTry.useBarcodeRecognition)
            {
                if (pageBarcodes != null && mBarcodeFormats != null)
                {
                    foreach (ReadResultModel barcode in pageBarcodes)
                    {
                        WriteToLog?.Invoke(3, "Looking for a maching barcode format...");

                        BarcodeFormatModel barcodeFormat = BarcodeAnalyzer.GetBarcodeFormatFromBarcode(mBarcodeFormats, (int)barcode.encoding, barcode.value);
                        if (barcodeFormat != null)
                        {
                            WriteToLog?.Invoke(3, "Barcode format " + barcodeFormat.description + " matches");

                            //	Get the document type
                            WriteToLog?.Invoke(3, "Getting document type...");
                            int documentType = BarcodeAnalyzer.GetDocumentTypeFromBarcode(barcodeFormat, barcode.value);

                            if (documentType == formToTry.documentTypeId)
                            {
                                WriteToLog?.Invoke(3, string.Format("Document type {0} matches. Looking for page number...", documentType));

                                //	Get the page number
                                int barcodePageNumber = BarcodeAnalyzer.GetPageNumberFromBarcode(barcodeFormat, barcode.value);

                                WriteToLog?.Invoke(3, string.Format("Barcode page number: {0}", barcodePageNumber));

                                // This test and the next one exclude each other: a format that
                                // carries page numbers must match exactly, and one without them
                                // matches on document type alone.
                                if (barcodeFormat.checkForPageNumber && barcodePageNumber == formToTry.barcodePageNumber)
                                {
                                    match = true;
                                    WriteToLog?.Invoke(3, "Page numbers match");
                                }

                                if (!barcodeFormat.checkForPageNumber)
                                {
                                    match = true;
                                    WriteToLog?.Invoke(3, "Barcode does not contain the page number");
                                }
                            }
                            else
                            {
                                WriteToLog?.Invoke(3, string.Format("Barcode document type {0} does not match form document type {1}", documentType, formToTry.documentTypeId));
                            }
                        }
                        else
                        {
                            WriteToLog?.Invoke(3, "Barcode format was not found");
                        }

                        if (match)
                        {
                            //Success!
                            break;
                        }
                    }
                }
                else
                {
                    // Reached when either the page's barcode list or the configured formats are
                    // null; the form then fails.
                    WriteToLog?.Invoke(3, "Page does not have barcodes");
                }
            }
            else
            {
                match = true;
                WriteToLog?.Invoke(3, "Form does not use barcode recognition");
            }

            WriteToLog?.Invoke(3, string.Format("Found barcode match: {0}", match));

            WriteToLog?.Invoke(2, "Exit TryBarcode");

            return match;
        }

        /// <summary>
        /// Every page mark must be found for the form to pass, so the first missing mark ends the
        /// loop with a failure; a form with no marks passes.
        /// </summary>
        private bool TryCorrelation(FormSetFormModel formToTry, Bitmap pageImage)
        {   
            WriteToLog?.Invoke(2, "Enter TryCorrelation");

            WriteToLog?.Invoke(3, "Looking at form " + formToTry.name);

            bool match = true;

            if (formToTry.pageMarks.Count > 0)
            {
                foreach (FormPageMarkModel pageMark in formToTry.pageMarks)
                {
                    // Asks for a single hit, because only the mark's presence matters here.
                    Point[] foundPoints = ImageRecognition.LocateFormPageMarks(pageImage, pageMark, 1);
                    // A lone empty point covers both a mark with no image and a search with no
                    // hit.
                    if (foundPoints.Length == 1 && foundPoints[0].IsEmpty)
                    {
                        WriteToLog?.Invoke(3, string.Format("Page mark {0} does not match", pageMark.area));

                        match = false;
                        break;
                    }
                }
            }
            else
            {
                WriteToLog?.Invoke(3, "Form does not contain page marks");
            }

            WriteToLog?.Invoke(3, string.Format("Found correlation match: {0}", match));

            WriteToLog?.Invoke(2, "Exit TryCorrelation");

            return match;
        }

        #endregion

        #region --Data members--

        private List<BarcodeFormatModel> mBarcodeFormats;
        private BarcodeAnalyzer mBarcodeAnalyzer;
        private CorrelationRecognition mImageRecognition;

        #endregion
    }
}
