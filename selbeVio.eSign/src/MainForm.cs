/*
 * Runs the signing window around one open package at a time. ProcessDocumentQueueAsync dequeues
 * document paths until one opens. OpenDocumentAsync has a form set chosen and the pages recognized
 * before making the package CurrentPackage, and ShowPackage redraws the current page from it.
 * While a SignatureForm dialog is open, its event handlers share mSignatureForm and mSigningPage
 * to chain from area to area. FinishPackageAsync hands the package to the upload queue and starts
 * the next pass, and closing the window waits for the upload shutdown.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using selbeVio.Common.FormsProcessing;

namespace selbeVio.eSign
{
    /// <summary>
    /// The main window: it takes the queued documents one at a time, has the form set chosen and
    /// the pages recognized, shows the package page by page with its signature areas, drives the
    /// signing, and completes or holds the package into the upload queue.
    /// </summary>
    public class MainForm : Form
    {
        public delegate void CheckForActionDelegate(Splash splash, ReadOnlyCollection<string> commandLine);

        public static MainForm Default { get; private set; }

        /// <summary>
        /// Null while no package is open; the queue loop opens another document only while it is
        /// null, and FinishPackageAsync sets it back to null.
        /// </summary>
        internal Package CurrentPackage;
        /// <summary>
        /// A key of CurrentPackage.Pages, not an index: it starts at the smallest key, and Previous
        /// and Next move by one only to a key that exists.
        /// </summary>
        internal int CurrentPageNumber;
        /// <summary>
        /// True while a queue pass runs, so a pass started during another pass's await returns at
        /// once instead of opening a second package.
        /// </summary>
        private bool mOpening;
        /// <summary>
        /// Stays false until PackageManager reports its background shutdown; until then
        /// OnFormClosing cancels every close.
        /// </summary>
        private bool mUploadShutDown;
        private SignatureForm mSignatureForm;
        /// <summary>
        /// The page of the area being signed; FindNextUnsignedArea starts its search there when
        /// set, otherwise on the current page.
        /// </summary>
        private Page mSigningPage;

        internal ToolStrip MainToolStrip;
        internal ToolStripButton SignToolStripButton;
        internal ToolStripButton PagesToolStripButton;
        internal ToolStripButton PreviousToolStripButton;
        internal ToolStripButton NextToolStripButton;
        internal ToolStripButton CompleteToolStripButton;
        internal ToolStripButton HoldToolStripButton;
        internal ToolStripButton StatusToolStripButton;
        internal Panel PagePanel;
        internal PictureBox PagePictureBox;
        internal StatusStrip MainStatusStrip;
        internal ToolStripStatusLabel PageStatusLabel;
        internal ToolStripStatusLabel ConnectionStatusLabel;

        public MainForm()
        {
            InitializeComponent();
            Default = this;
            ServerTools.ConnectionMode_Changed += ServerTools_ConnectionModeChanged;
            EsignEnvironment.PackageManager.OnPackagesFailing += PackageManager_PackagesFailing;
            ShowConnectionMode(ServerTools.ServerConnectionStatus);
            ShowPackage();
        }

        /// <summary>
        /// A second launch hands its command line on: its options replace the current ones and its
        /// documents join the queue.
        /// </summary>
        public void CheckForAction(Splash splash, ReadOnlyCollection<string> commandLine)
        {
            Log.WriteEntry(2, "Enter CheckForAction()");
            var parameters = ParameterParser.ParseStartupArguments(commandLine);
            Program.ResetStartupOptions(ParameterParser.GetStartupOptions(parameters), ParameterParser.GetSignerOptions(parameters),
                ParameterParser.GetAttributeOptions(parameters), ParameterParser.GetOpenOptions(parameters));
            Activate();
            // The task is discarded, so CheckForAction returns at once; if a pass is already
            // running this call returns immediately, and the running pass still reaches new
            // entries because it rechecks the queue on each loop.
            _ = ProcessDocumentQueueAsync();
            Log.WriteEntry(2, "Exit CheckForAction()");
        }

        public DialogResult ShowModalIndexingBox(IndexingBox indexingBox)
        {
            return InvokeRequired ? (DialogResult)Invoke(new Func<DialogResult>(() => indexingBox.ShowDialog(this))) : indexingBox.ShowDialog(this);
        }

        public DialogResult ShowModalMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // The call re-enters through Invoke on the UI thread, where InvokeRequired is false,
            // and the box is shown with this window as owner.
            if (InvokeRequired)
                return (DialogResult)Invoke(new Func<DialogResult>(() => ShowModalMessageBox(text, caption, buttons, icon, defaultButton)));
            return MessageBox.Show(this, text, caption, buttons, icon, defaultButton);
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            await ProcessDocumentQueueAsync();
        }

        /// <summary>
        /// Opens the queued documents, one package at a time: the next one opens when the current
        /// package leaves the window.
        /// </summary>
        internal async Task ProcessDocumentQueueAsync()
        {
            if (mOpening)
                return;

            mOpening = true;
            try
            {
                // The loop stops as soon as a document becomes CurrentPackage or the queue is
                // empty. Example: with three paths queued, the first opens and the loop ends;
                // Complete clears CurrentPackage and its new pass opens the second. A path that is
                // missing, fails or is cancelled leaves CurrentPackage null, so the next path is
                // tried straight away.
                while (CurrentPackage == null && EsignEnvironment.DocumentQueue.Count > 0)
                    await OpenDocumentAsync(EsignEnvironment.DocumentQueue.Dequeue());
            }
            finally
            {
                // Reset in finally so an exception from OpenDocumentAsync does not block every
                // later pass.
                mOpening = false;
            }
        }

        internal async Task OpenDocumentAsync(string documentPath)
        {
            Log.WriteEntry(2, "Enter OpenDocumentAsync()");
            Log.WriteEntry(3, "Opening " + documentPath);

            // A missing file is reported and skipped; CurrentPackage stays null, so the queue loop
            // moves on to the next path.
            if (!File.Exists(documentPath))
            {
                Log.WriteEntry(1, "The document was not found: " + documentPath);
                ShowModalMessageBox($"The document {documentPath} cannot be found.", "Open Document", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }

            Package package;
            try
            {
                package = new Package(documentPath);
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Exception opening " + documentPath);
                ShowModalMessageBox($"The document {documentPath} cannot be opened: {ex.Message}", "Open Document", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }

            // The package is opened read-only with shared reads for form set selection, and the
            // stream and dialog are both disposed before recognition starts.
            using (var packageStream = package.GetPackageStream(FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var selectFormSet = new SelectFormSetForm(new FormsRecognition(ServerTools.AllData.barcodeFormats), packageStream.UnderlyingStream, package.Pages))
            {
                // Cancelling, or closing with no form set chosen, deletes the package's own file
                // at PackageFilePath and leaves no package open.
                if (selectFormSet.ShowDialog(this) != DialogResult.OK || selectFormSet.SelectedFormSet == null)
                {
                    Log.WriteEntry(3, "No form set was selected: the package is closed");
                    File.Delete(package.PackageFilePath);
                    return;
                }

                package.FormSetClass = selectFormSet.SelectedFormSet;
            }

            // Recognition finishes before the package becomes current, so ShowPackage never draws
            // a page without its form and areas; an exception other than
            // PackageProcessingException leaves here before the package is shown.
            await RecognizePagesAsync(package);

            CurrentPackage = package;
            // The page keys need not start at 1, so the first page is the smallest key; an empty
            // Pages would make Min throw.
            CurrentPageNumber = package.Pages.Keys.Min();
            ShowPackage();
            Log.WriteEntry(2, "Exit OpenDocumentAsync()");
        }

        /// <summary>
        /// Assigns each page to a form of the form set and creates its signature areas; a page that
        /// fits more than one form is reported and left without a form.
        /// </summary>
        internal async Task RecognizePagesAsync(Package package)
        {
            var processor = new PackageProcessor(new FormsRecognition(ServerTools.AllData.barcodeFormats), package.FormSetClass);
            // Process returns the worker tasks before any page is queued; the pages are then fed
            // in page-number order, and EndQueue marks the end of input before the workers are
            // awaited.
            var workers = processor.Process(null);
            foreach (var page in package.Pages.Values.OrderBy(p => p.PageNumber))
                processor.Enqueue(page);
            processor.EndQueue();

            foreach (var worker in workers)
            {
                try
                {
                    // Each worker is awaited on its own, so a PackageProcessingException from one
                    // is shown and the rest are still awaited; any other exception propagates to
                    // OpenDocumentAsync.
                    await worker;
                }
                catch (PackageProcessingException ex)
                {
                    ShowModalMessageBox(ex.Message, "Page Recognition", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
            }
        }

        /// <summary>
        /// Shows the current page with its signatures and the areas still to be signed.
        /// </summary>
        internal void ShowPackage()
        {
            bool hasPackage = CurrentPackage != null;
            // Upload Status stays enabled with no package so the upload queue can always be
            // viewed; Previous and Next are set again below from the page keys.
            foreach (ToolStripItem item in MainToolStrip.Items)
                item.Enabled = hasPackage || item == StatusToolStripButton;

            PagePictureBox.Image?.Dispose();
            PagePictureBox.Image = null;
            if (!hasPackage)
            {
                PageStatusLabel.Text = "No document";
                Text = "selbeVio.eSign";
                return;
            }

            Text = $"selbeVio.eSign - {CurrentPackage.FormSetClass.name} - {CurrentPackage.Status.ReceiptNumber}";
            // The indexer throws if CurrentPageNumber is not a key, which is why Previous and Next
            // are enabled only for existing neighbour keys.
            var page = CurrentPackage.Pages[CurrentPageNumber];
            page.Viewed = true;

            // The bitmap already carries the signatures made so far; each area still needing one
            // gets a 3-pixel red frame and its annotation text in a 24-pixel font at its top-left
            // corner.
            Bitmap image = ImageTools.OverlayPageSignatures(CurrentPackage, CurrentPageNumber);
            using (var graphics = Graphics.FromImage(image))
            using (var pen = new Pen(Color.Red, 3))
            using (var font = new Font(FontFamily.GenericSansSerif, 24F, GraphicsUnit.Pixel))
            {
                foreach (var area in page.SignatureAreas.Where(a => a.NeedsSignature))
                {
                    graphics.DrawRectangle(pen, area.Area);
                    graphics.DrawString(area.AnnotationText, font, Brushes.Red, area.Area.Location);
                }
            }
            page.AreasDrawn = true;
            PagePictureBox.Image = image;
            PageStatusLabel.Text = $"Page {CurrentPageNumber} of {CurrentPackage.TotalPages} - {page.FormDescription}";
            // Gaps in the page keys stop navigation: with pages 1, 2 and 4, Next is disabled on
            // page 2.
            PreviousToolStripButton.Enabled = CurrentPackage.Pages.ContainsKey(CurrentPageNumber - 1);
            NextToolStripButton.Enabled = CurrentPackage.Pages.ContainsKey(CurrentPageNumber + 1);
        }

        internal void ShowPage(int pageNumber)
        {
            CurrentPageNumber = pageNumber;
            ShowPackage();
        }

        #region Signing

        /// <summary>
        /// Signs the package's unsigned areas in turn, starting on the current page.
        /// </summary>
        internal void SignPackage(SignatureForm.SignBy signBy)
        {
            var area = FindNextUnsignedArea(null, 0);
            if (area == null)
            {
                ShowModalMessageBox("All signature areas are signed.", "Sign", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                return;
            }

            using (mSignatureForm = new SignatureForm())
            {
                // One menu entry per signer slot: a signer type with SignerCount 2 gives entries
                // numbered (1) and (2), each tagged with the type and the number as text.
                foreach (var signer in CurrentPackage.FormSetClass.DocumentSigners)
                {
                    for (int number = 1; number <= signer.SignerCount; number++)
                    {
                        var item = new ToolStripMenuItem($"{signer.SignerType} ({number})") { Tag = new[] { signer.SignerType, number.ToString() } };
                        item.Click += mSignatureForm.SignerButton_Click;
                        mSignatureForm.SignerToolStripButton.DropDownItems.Add(item);
                    }
                }

                mSignatureForm.FormsetSignatureSkipSetting = CurrentPackage.FormSetClass.allowSignatureSkip;
                mSignatureForm.SigningBy = signBy;
                mSignatureForm.ActiveArea = area;
                mSignatureForm.DocumentTitle = CurrentPackage.FormSetClass.name;
                mSignatureForm.Signature_Begin += SignatureForm_SignatureBegin;
                mSignatureForm.Signature_Complete += SignatureForm_SignatureComplete;
                mSignatureForm.SignerType_Changed += SignatureForm_SignerTypeChanged;
                // ShowDialog blocks while the handlers below chain from area to area;
                // ShutdownSignatureSystem runs after the dialog closes and before it is disposed.
                mSignatureForm.ShowDialog(this);
                mSignatureForm.ShutdownSignatureSystem();
            }
            mSignatureForm = null;
            ShowPackage();
        }

        /// <summary>
        /// The next area to sign: the signer's next one on the signing page, then any unsigned area
        /// from that page on, then from the first page.
        /// </summary>
        private PageSignature FindNextUnsignedArea(string signerType, int signerNumber)
        {
            var pages = CurrentPackage.Pages.Values.OrderBy(p => p.PageNumber).ToList();
            var start = mSigningPage ?? CurrentPackage.Pages[CurrentPageNumber];
            // The search rotates the ordered pages to begin at start: with pages 1 to 5 and start
            // 3 it visits 3, 4, 5, 1, 2. If start is not among them, SkipWhile yields nothing and
            // TakeWhile yields every page, so the search runs from the first page.
            foreach (var page in pages.SkipWhile(p => p != start).Concat(pages.TakeWhile(p => p != start)))
            {
                // A true result leaves the found area in page.UnsignedArea, which is returned; a
                // signer type limits the search to that signer's areas.
                bool found = signerType == null ? page.NextUnsignedSignatureArea() : page.NextUnsignedSignatureArea(signerType, signerNumber);
                if (found)
                {
                    mSigningPage = page;
                    return page.UnsignedArea;
                }
            }
            return null;
        }

        private void SignatureForm_SignatureBegin(PageSignature currentArea)
        {
            // Marks the area Signing and brings its page into view, since the chained search may
            // have moved to another page.
            currentArea.SignedStatus = PageSignature.SignedStatusEnum.Signing;
            if (mSigningPage.PageNumber != CurrentPageNumber)
                ShowPage(mSigningPage.PageNumber);
        }

        private void SignatureForm_SignatureComplete(SignatureForm.SignatureResult result)
        {
            var area = mSignatureForm.ActiveArea;
            switch (result)
            {
                case SignatureForm.SignatureResult.Signed:
                    area.SignatureString = mSignatureForm.SignatureData;
                    area.SignatureSystemType = mSignatureForm.AcquisitionControl1.SignatureSystemType;
                    area.SignedDate = DateTime.Now;
                    // An area that already has image bytes keeps them; otherwise the pad bitmap is
                    // made at the area's size, and white is made transparent so the page shows
                    // through when signatures are overlaid.
                    if (area.ImageBytes == null)
                    {
                        using (var signatureImage = mSignatureForm.SignatureBitmap(new Rectangle(Point.Empty, area.Area.Size), mSigningPage.PageSize.Width))
                        {
                            signatureImage.MakeTransparent(Color.White);
                            area.ImageBytes = ImageTools.BitmapToBytes(signatureImage);
                        }
                    }
                    area.SignedStatus = PageSignature.SignedStatusEnum.Signed;
                    break;
                case SignatureForm.SignatureResult.Skipped:
                    area.SignedStatus = PageSignature.SignedStatusEnum.Skipped;
                    break;
                // Any other result puts the area back to Unsigned and closes the dialog without
                // redrawing, which the caller does after ShowDialog returns.
                default:
                    area.SignedStatus = PageSignature.SignedStatusEnum.Unsigned;
                    mSignatureForm.Close();
                    return;
            }

            ShowPackage();
            // Area mode signs one area only; SignerType mode looks for the same signer's next
            // area; other modes take any unsigned area.
            var next = mSignatureForm.SigningBy == SignatureForm.SignBy.Area ? null
                : mSignatureForm.SigningBy == SignatureForm.SignBy.SignerType ? FindNextUnsignedArea(area.SignerType, area.SignerNumber)
                : FindNextUnsignedArea(null, 0);
            // Page mode also stops at a page boundary: SignatureBegin has shown the signing page,
            // so if the next area is found on page 3 while page 2 is current, the dialog closes.
            if (next == null || (mSignatureForm.SigningBy == SignatureForm.SignBy.Page && mSigningPage.PageNumber != CurrentPageNumber))
            {
                mSignatureForm.Close();
                return;
            }

            mSignatureForm.SignatureData = string.Empty;
            mSignatureForm.ActiveArea = next;
            mSignatureForm.SignActiveArea();
        }

        private void SignatureForm_SignerTypeChanged(string signerType, int signerNumber)
        {
            // The area left behind goes back from Signing to Unsigned; if the new signer has no
            // unsigned area, the dialog keeps its active area.
            mSignatureForm.ActiveArea.SignedStatus = PageSignature.SignedStatusEnum.Unsigned;
            var next = FindNextUnsignedArea(signerType, signerNumber);
            if (next != null)
            {
                mSignatureForm.ActiveArea = next;
                mSignatureForm.SignActiveArea();
            }
        }

        /// <summary>
        /// A click on an unsigned area signs that area alone.
        /// </summary>
        private void PagePictureBox_MouseClick(object sender, MouseEventArgs e)
        {
            var page = CurrentPackage?.Pages[CurrentPageNumber];
            // The picture box is AutoSize, so the image is drawn unscaled at its origin and click
            // coordinates match the area rectangles; with overlapping areas the first in the list
            // wins.
            var area = page?.SignatureAreas.FirstOrDefault(a => a.NeedsSignature && a.Area.Contains(e.Location));
            if (area == null)
                return;

            // Sets the signing page and area as FindNextUnsignedArea would; Area mode and the lack
            // of a signer menu limit this dialog to the clicked area.
            mSigningPage = page;
            page.UnsignedArea = area;
            using (mSignatureForm = new SignatureForm())
            {
                mSignatureForm.FormsetSignatureSkipSetting = CurrentPackage.FormSetClass.allowSignatureSkip;
                mSignatureForm.SigningBy = SignatureForm.SignBy.Area;
                mSignatureForm.ActiveArea = area;
                mSignatureForm.DocumentTitle = CurrentPackage.FormSetClass.name;
                mSignatureForm.Signature_Begin += SignatureForm_SignatureBegin;
                mSignatureForm.Signature_Complete += SignatureForm_SignatureComplete;
                mSignatureForm.ShowDialog(this);
                mSignatureForm.ShutdownSignatureSystem();
            }
            mSignatureForm = null;
            ShowPackage();
        }

        #endregion

        #region Completion

        /// <summary>
        /// Completes the package, or puts it on hold: once ArchiveTools has written it to the
        /// upload queue, it leaves the window and the next queued document opens.
        /// </summary>
        internal async Task<bool> FinishPackageAsync(bool hold)
        {
            var package = CurrentPackage;
            // A form set with an OLE profile, a workflow plan or remote signers needs remote
            // signing, which selects the completed state and the status dialog below.
            bool remoteSigning = package.FormSetClass.oleProfile != null || package.FormSetClass.workflowPlan != null || package.FormSetClass.RemoteDocumetSigners.Count > 0;
            package.Status.State = hold ? PackageStatus.PackageStates.OnHold
                : remoteSigning ? PackageStatus.PackageStates.ReadyToCreateOLEPackage : PackageStatus.PackageStates.ReadyForCompletion;

            var archiveTools = new ArchiveTools(this);
            // The state is set before ArchiveTools prepares the package; if preparing fails, false
            // is returned and the package stays open.
            if (!(hold ? archiveTools.PreparePackageForHold(package) : archiveTools.PreparePackageForArchive(package)))
                return false;

            // The archive goes to the upload queue before the package leaves the window, and the
            // working file is deleted last.
            EsignEnvironment.PackageManager.Add(package.ArchivePath);
            CurrentPackage = null;
            ShowPackage();
            File.Delete(package.PackageFilePath);

            if (!hold && remoteSigning)
            {
                using (var oleStatusForm = new OLEStatusForm())
                    oleStatusForm.ShowDialog(this);
            }

            await ProcessDocumentQueueAsync();
            return true;
        }

        #endregion

        #region Upload

        private void ServerTools_ConnectionModeChanged(ServerTools.ConnectionMode currentMode)
        {
            // The event can be raised off the UI thread; BeginInvoke posts the call without
            // blocking the raiser.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => ServerTools_ConnectionModeChanged(currentMode)));
                return;
            }

            ShowConnectionMode(currentMode);
            if (currentMode == ServerTools.ConnectionMode.ConnectedToServer)
                EsignEnvironment.PackageManager.RetryErrorPackages();
        }

        private void ShowConnectionMode(ServerTools.ConnectionMode currentMode)
        {
            ConnectionStatusLabel.Text = currentMode == ServerTools.ConnectionMode.ConnectedToServer ? "Connected" : "Disconnected";
        }

        private void PackageManager_PackagesFailing()
        {
            StatusToolStripButton.Text = $"Upload Status ({EsignEnvironment.PackageManager.PackagesWaitingForTransfer()} waiting)";
        }

        internal void ShowTransferStatus()
        {
            // A modeless form is disposed when the user closes it, so a new one is made then;
            // otherwise the existing one is shown again and brought to the front.
            if (EsignEnvironment.TransferStatusForm == null || EsignEnvironment.TransferStatusForm.IsDisposed)
                EsignEnvironment.TransferStatusForm = new PackageUploader.StatusForm();
            EsignEnvironment.TransferStatusForm.Show(this);
            EsignEnvironment.TransferStatusForm.Activate();
        }

        /// <summary>
        /// The window closes once the upload has finished the package in transfer.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The first close is cancelled and the upload shut down; OnBackgroundShutdown sets
            // mUploadShutDown and posts Close again, and that second close passes through to the
            // base.
            if (!mUploadShutDown)
            {
                e.Cancel = true;
                PageStatusLabel.Text = $"Closing: {EsignEnvironment.PackageManager.PackagesWaitingForTransfer()} packages wait for the upload";
                EsignEnvironment.PackageManager.OnBackgroundShutdown += () =>
                {
                    mUploadShutDown = true;
                    BeginInvoke(new Action(Close));
                };
                EsignEnvironment.PackageManager.Shutdown();
                return;
            }

            ServerTools.ConnectionMode_Changed -= ServerTools_ConnectionModeChanged;
            base.OnFormClosing(e);
        }

        #endregion

        /// <summary>
        /// WinForms docks controls from the last added to the first, so the status strip and tool
        /// strip take their edges before the Fill panel gets the rest, where the AutoSize picture
        /// box scrolls at full size.
        /// </summary>
        private void InitializeComponent()
        {
            SignToolStripButton = new ToolStripButton("Sign", null, (s, e) => SignPackage(SignatureForm.SignBy.Document)) { Name = "SignToolStripButton" };
            PagesToolStripButton = new ToolStripButton("Pages to View", null, PagesToolStripButton_Click) { Name = "PagesToolStripButton" };
            PreviousToolStripButton = new ToolStripButton("Previous", null, (s, e) => ShowPage(CurrentPageNumber - 1)) { Name = "PreviousToolStripButton" };
            NextToolStripButton = new ToolStripButton("Next", null, (s, e) => ShowPage(CurrentPageNumber + 1)) { Name = "NextToolStripButton" };
            CompleteToolStripButton = new ToolStripButton("Complete", null, async (s, e) => await FinishPackageAsync(false)) { Name = "CompleteToolStripButton" };
            HoldToolStripButton = new ToolStripButton("Hold", null, async (s, e) => await FinishPackageAsync(true)) { Name = "HoldToolStripButton" };
            StatusToolStripButton = new ToolStripButton("Upload Status", null, (s, e) => ShowTransferStatus()) { Name = "StatusToolStripButton" };
            MainToolStrip = new ToolStrip { Name = "MainToolStrip" };
            MainToolStrip.Items.AddRange(new ToolStripItem[] { SignToolStripButton, PagesToolStripButton, PreviousToolStripButton, NextToolStripButton, CompleteToolStripButton, HoldToolStripButton, StatusToolStripButton });
            PagePictureBox = new PictureBox { Name = "PagePictureBox", SizeMode = PictureBoxSizeMode.AutoSize };
            PagePictureBox.MouseClick += PagePictureBox_MouseClick;
            PagePanel = new Panel { Name = "PagePanel", Dock = DockStyle.Fill, AutoScroll = true };
            PagePanel.Controls.Add(PagePictureBox);
            PageStatusLabel = new ToolStripStatusLabel { Name = "PageStatusLabel", Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            ConnectionStatusLabel = new ToolStripStatusLabel { Name = "ConnectionStatusLabel" };
            MainStatusStrip = new StatusStrip { Name = "MainStatusStrip" };
            MainStatusStrip.Items.AddRange(new ToolStripItem[] { PageStatusLabel, ConnectionStatusLabel });
            ClientSize = new Size(900, 700);
            Controls.Add(PagePanel);
            Controls.Add(MainToolStrip);
            Controls.Add(MainStatusStrip);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "selbeVio.eSign";
        }

        /// <summary>
        /// Lists the unread pages in a modal dialog with the form set's viewAllPages setting; a
        /// page picked there is shown at once through ShowPage while the dialog stays open.
        /// </summary>
        private void PagesToolStripButton_Click(object sender, EventArgs e)
        {
            var pagesToView = new BindingList<Page>(CurrentPackage.GetUnreadPages().ToList());
            using (var pagesToViewForm = new PagesToViewForm(CurrentPackage.FormSetClass.viewAllPages, pagesToView))
            {
                pagesToViewForm.ViewPage_Clicked += ShowPage;
                pagesToViewForm.ShowDialog(this);
            }
        }
    }
}
