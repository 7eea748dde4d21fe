using System.Threading.Tasks;
using selbeVio.Common.FormsProcessing;
using selbeVio.Common.FormLibrary;
using selbeVio.Common.BarcodeProcessing;
using selbeVio.Common.FormLibrary.Models;
using selbeVio.Common.BarcodeAnalysis;
using System.Collections.Generic;
using System.Threading;
using System;
using System.Text;
using System.Linq;
using System.Collections.Concurrent;
using System.Diagnostics;
using static selbeVio.Common.FormLibrary.Models.FormModel;

namespace selbeVio.eSign
{
    /// <summary>
    /// Matches pages to forms on several worker tasks. The order is: Process starts the workers,
    /// Enqueue feeds pages, and EndQueue lets the workers finish once the queue is drained.
    /// </summary>
    public class PackageProcessor
    {
        #region Constants

        /// <summary>
        /// The number of threads to utilize for processing per CPU
        /// </summary>
        private const int _threadsPerProcessor = 2;

        #endregion

        #region Fields

        private Task[] _workers; // The worker threads for Package Processing
        private BlockingCollection<Page> _jobs; // The queue of pages for the worker threads
        private BarcodeReader _barcodeReader; // Reader that is used to recognize barcodes on a page.
        private FormsRecognition _formsRecognition; // FormsRecognition instance for the package
        private FormSet _formSet; // Form Set used to process this package.

        #endregion


        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageProcessor"/> class.
        /// </summary>
        /// <param name="formsRecognition">The forms recognition.</param>
        /// <param name="formSet">The form set.</param>
        public PackageProcessor(FormsRecognition formsRecognition, FormSet formSet)
        {
            // Determine number of threads
            var threadCount = Environment.ProcessorCount * _threadsPerProcessor;

            // Initialize fields
            _jobs = new BlockingCollection<Page>();
            // The constructor only sizes the worker array. Workers are created in Process.
            _formsRecognition = formsRecognition;
            _formSet = formSet;

            // Assign the barcodereader to the class instance
            _barcodeReader = new BarcodeReader();

            // Worker threads
            _workers = new Task[threadCount];

            // configure the barcode reader
            _barcodeReader.ConfigureReaderFromFormats(ServerTools.AllData.barcodeFormats);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Enqueues the specified page.
        /// </summary>
        /// <param name="page">The page.</param>
        public void Enqueue(Page page)
        {
            // Pages enqueued after EndQueue are ignored without an error.
            if (!_jobs.IsAddingCompleted)
            {
                Log.WriteEntry(Log.LogLevel.Trace, $"Enqueue page {page.PageNumber}");
                _jobs.Add(page);
            }
        }

        /// <summary>
        /// Startes processing of the pages asynchronously.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <returns></returns>
        public Task[] Process(IProgress<Page> progress)
        {
            // Create workers to process images concurrently to take advantage of multi-core
            for (int taskCount = 0; taskCount < _workers.Length; taskCount++)
            {
                // There is one worker per array slot, ProcessorCount × 2, e.g. 8 workers on 4
                // cores.
                var task = Task.Run(() => { OnHandlerStart(progress); }).ContinueWith((t) =>
                {
                    // make sure we unwrap our actual exception
                    if (t.IsFaulted)
                    {
                        // The innermost exception is logged and rethrown, so the returned task
                        // faults with it and not with only an AggregateException.
                        Exception ex = t.Exception;
                        while (ex is AggregateException && ex.InnerException != null) ex = ex.InnerException;

                        // log it and bubble it up
                        Log.WriteException(ex, "Package processing exception");
                        throw ex;
                    }
                });

                // add our task to the list
                _workers[taskCount] = task;
            }

            // return the worker list
            return _workers;
        }

        /// <summary>
        /// Indicates that no more pages will be enqueued.
        /// This allows the PackageProcessor to signal to processing
        /// threads that processing is complete.
        /// </summary>
        public void EndQueue()
        {
            _jobs.CompleteAdding();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// GetConsumingEnumerable blocks until pages arrive. The loop ends only after EndQueue and
        /// an empty queue, so without EndQueue the workers never complete.
        /// </summary>
        private void OnHandlerStart(IProgress<Page> progress)
        {
            //--- With a blocking collection iterate the pages without having to polling, with this handoff as they get loaded.
            foreach (Page page in _jobs.GetConsumingEnumerable())
            {
                //--- Read form information and barcodes all pages in parallel
                Log.WriteEntry(Log.LogLevel.Trace, $"Starting page {page.PageNumber} recognition on thread {System.Threading.Thread.CurrentThread.ManagedThreadId}");
                // An exception here ends this worker's loop. The other workers keep consuming the
                // queue.
                MatchPageToForm(page);

                //--- Report progress
                if (progress != null)
                {
                    // Report is called from several worker threads, so the progress handler can
                    // run concurrently.
                    progress.Report(page);
                }
            }

            //--- Queue has been completed, thread closes
            Log.WriteEntry(Log.LogLevel.Detail, $"Done Processing thread {System.Threading.Thread.CurrentThread.ManagedThreadId}");
        }

        /// <summary>
        /// Matches a page to a form within the file
        /// </summary>
        /// <param name="page">The page.</param>
        private void MatchPageToForm(Page page)
        {
            //--- Read form or barcode from entire bitmap
            if (page.Form == null)
            {
                //--- Get bitmap from PDF page
                using (var fullBitmap = page.GetImage())
                {
                    // Read barcodes unless we have delivered them to the page
                    if (page.Barcodes == null)
                    {
                        // Barcodes already on the page are kept, so the reader runs only when none
                        // were supplied.
                        page.ReadBarcodes(fullBitmap, _barcodeReader);
                    }

                    //--- Find the match
                    var foundPages = _formsRecognition.MatchPageToForm(_formSet.Forms, fullBitmap, page.PageNumber - 1, page.Barcodes);

                    //--- Use a single match, or throw if there are multiple matches
                    if (foundPages.Count == 1)
                    {
                        // The page gets a clone, not the form set's own form instance.
                        page.Form = FormSet.CloneForm(foundPages[0]);
                    }
                    else if (foundPages.Count > 1)
                    {
                        //--- Build detailed message
                        StringBuilder sb = new StringBuilder();
                        // With more than one match the page cannot be assigned a form, so
                        // processing of it stops with a list of the candidates.
                        sb.AppendLine($"Page {page.PageNumber} was found to have multiple matching forms.");
                        sb.AppendLine("Possible matches (Form Description, Document Type Description):");

                        //--- List the matching form and document types
                        foreach (var item in foundPages)
                        {
                            sb.AppendLine("\t" + item.name + ", " + item.documentTypeDisplayName);
                        }

                        //--- Throwing an exception
                        throw new PackageProcessingException(sb.ToString(), page);
                    }

                    foundPages.Clear();
                }
            }

            // Create signature zones
            page.CreatePageSignatureAreas(_formSet.DocumentSigners, _formSet.RemoteDocumetSigners);
        }

        #endregion

    }

    /// <summary>
    /// An exception specific to Package Processing.
    /// </summary>
    public class PackageProcessingException : Exception
    {
        /// <summary>
        /// Carries the page that failed, so the caller can point to it.
        /// </summary>
        public Page ExceptionPage { get; set; }

        public PackageProcessingException(string message, Page page) : base(message) { ExceptionPage = page; }
    }
}
