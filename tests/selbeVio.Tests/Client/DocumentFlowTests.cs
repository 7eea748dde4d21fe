/*
 * Runs the whole client in disconnected mode against a form cache written from the sample data,
 * often rewritten by text replacement, and opens generated PDFs through the start query. Toolbar
 * clicks are posted with BeginInvoke so a modal window they open does not block the test thread.
 * WaitForForm then finds that window and OnUi acts on it on its own thread. Each test checks what
 * the client leaves behind: the open package's pages and signature areas, a stored setting, or the
 * Archive.json written under the package's receipt number.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using selbeVio.eSign;
using Xunit;

namespace selbeVio.Tests.Client
{
    /// <summary>
    /// A document printed to the client: opened, its form set found, its pages recognized, signed
    /// on the simulated pad, indexed and completed or held into the upload queue. The client runs
    /// disconnected from the form cache of the sample server data.
    /// </summary>
    public class DocumentFlowTests
    {
        /// <summary>Types the value the indexing box asks for and presses OK; the error it then shows, empty for none.</summary>
        private static string Index(string attribute, string value)
        {
            // The box is matched by its prompt text, which must equal "Enter the " followed by the
            // caller's attribute. ErrorProvider.GetError gives an empty string when no error is
            // set, so an empty result means the value was accepted.
            IndexingBox box = ClientSession.WaitForForm<IndexingBox>(b => b.AttributeDescriptionLabel.Text == "Enter the " + attribute);
            string error = null;
            ClientSession.OnUi(box, () =>
            {
                box.AttributeValueTextBox.Text = value;
                box.AttributeOKButton.PerformClick();
                error = box.HelpErrorProvider.GetError(box.AttributeValueTextBox);
            });
            return error;
        }

        /// <summary>
        /// Signs the package by document on the simulated pad: the Customer's required areas are
        /// signed and the Employee's optional ones skipped, the only ones whose Skip is enabled.
        /// </summary>
        private static void SignAll(MainForm main, int areas)
        {
            // Posted rather than run, since signing opens modal windows that would block until the
            // loop below answers them.
            main.BeginInvoke((Action)main.SignToolStripButton.PerformClick);
            for (int area = 0; area < areas; area++)
            {
                // Waiting for Signing with Accept enabled keeps the loop from acting on a window
                // that is between areas. areas counts every area, skipped ones included.
                SignatureForm signatureForm = ClientSession.WaitForForm<SignatureForm>(f => f.AcceptSignatureButton.Enabled && f.ActiveArea.SignedStatus == PageSignature.SignedStatusEnum.Signing);
                bool optional = signatureForm.ActiveArea.SignerType == "Employee";
                Assert.Equal(optional, signatureForm.SkipToolStripButton.Enabled);
                // Required areas are accepted and optional ones skipped; the assertion above shows
                // Skip is enabled exactly for the Employee's areas.
                ClientSession.OnUi(signatureForm, optional ? (Action)signatureForm.SkipToolStripButton.PerformClick : signatureForm.AcceptSignatureButton.PerformClick);
            }
            // Signing is over only when the last signature window has closed.
            ClientSession.WaitFor(() => !Application.OpenForms.OfType<SignatureForm>().Any());
        }

        /// <summary>The sample forms recognized by their barcodes alone, on any page.</summary>
        private static string ByBarcode(string forms)
        {
            // Plain text replacement, so it depends on the cache JSON writing each key with one
            // space after the colon. Page order numbers 1 and 2 both become 0.
            return forms.Replace("\"useBarcodeRecognition\": false", "\"useBarcodeRecognition\": true").Replace("\"pageOrderNumber\": 1", "\"pageOrderNumber\": 0").Replace("\"pageOrderNumber\": 2", "\"pageOrderNumber\": 0");
        }

        /// <summary>The sample forms with no key form: the form set is not recognized.</summary>
        private static string NoKeyForm(string forms)
        {
            return forms.Replace("\"keyForm\": true", "\"keyForm\": false");
        }

        /// <summary>
        /// Values for two attributes given on the start query. The account number is not among
        /// them, so the client still asks for it unless a barcode supplies it.
        /// </summary>
        private const string Attributes = "attribute=CustomerName:Ann&attribute=SigningDate:2026-12-15";

        private static JObject Archive(Package package)
        {
            // Read after the package is completed or held, from the folder named by its receipt
            // number under ArchivePath.
            return JObject.Parse(File.ReadAllText(Path.Combine(ArchiveTools.ArchivePath, package.Status.ReceiptNumber, "Archive.json")));
        }

        [Fact]
        public void AnOpenedDocumentIsRecognizedSignedIndexedAndCompletedIntoTheUploadQueue()
        {
            // No server is started; disconnectedmode=1 in the query keeps the client on its local
            // form cache.
            using (var session = new ClientSession(startServer: false))
            {
                session.PutFormCacheInPlace();
                string pdf = session.WritePdf("Signed Documents/Agreement.pdf", 2);

                // The first open names a file that does not exist, which the client reports in an
                // Open Document message before it opens the second. signer=customer:1 asks for one
                // Customer signer.
                session.Start($"?disconnectedmode=1&qalevel=2&signer=customer:1&open={session.Root}/Missing.pdf&open={pdf}");

                Assert.Equal("Open Document", ClientSession.AnswerMessageBox());
                MainForm main = ClientSession.WaitForForm<MainForm>(m => m.CurrentPackage != null);
                Package package = main.CurrentPackage;
                Assert.Equal("Sample form set", package.FormSetClass.name);
                Assert.Equal(new[] { 1, 2 }, package.Pages.OrderBy(p => p.Key).Select(p => p.Value.Form.id));
                // Three areas over two pages: Customer areas that must be signed and a single
                // Employee area that may be skipped, as SignAll and the checks after it expect.
                Assert.Equal(3, package.Pages.Values.Sum(p => p.SignatureAreas.Count));
                Assert.True(File.Exists(package.PackageFilePath));
                Assert.Equal(1, main.CurrentPageNumber);

                // Pages to View lists the page not yet seen and shows the one clicked.
                main.BeginInvoke((Action)main.PagesToolStripButton.PerformClick);
                PagesToViewForm pagesToView = ClientSession.WaitForForm<PagesToViewForm>();
                // Page 1 is already shown, so only page 2 is listed as not yet seen. A click in
                // column 3 of row 0 shows it and closes the dialog.
                Assert.Equal(1, pagesToView.PagesToViewGridView.Rows.Count);
                ClientSession.OnUi(pagesToView, () => pagesToView.PagesToViewGridView_CellContentClick(pagesToView.PagesToViewGridView, new DataGridViewCellEventArgs(3, 0)));
                ClientSession.WaitFor(() => !pagesToView.Visible);
                Assert.Equal(2, main.CurrentPageNumber);

                // Signing by document: each area in turn; the required ones cannot be skipped.
                SignAll(main, 3);
                var areas = package.Pages.Values.SelectMany(p => p.SignatureAreas).ToList();
                Assert.All(areas.Where(a => a.SignerType == "Customer"), a =>
                {
                    Assert.Equal(PageSignature.SignedStatusEnum.Signed, a.SignedStatus);
                    Assert.NotEmpty(a.SignatureString);
                    Assert.NotNull(a.ImageBytes);
                });
                Assert.Equal(PageSignature.SignedStatusEnum.Skipped, areas.Single(a => a.SignerType == "Employee").SignedStatus);

                // Indexing: a required value left empty and a number given text are refused.
                main.BeginInvoke((Action)main.CompleteToolStripButton.PerformClick);
                // The box asks again after a refused value, so each refusal is followed by an
                // accepted value for the same attribute. Prompts come in the client's order:
                // customer name, account number, signing date.
                Assert.Contains("requires a value", Index("Customer name", ""));
                Assert.Empty(Index("Customer name", "Ann"));
                Assert.Contains("is not a valid value", Index("Account number", "12ab"));
                Assert.Empty(Index("Account number", "1234567890"));
                Assert.Empty(Index("Signing date", "2026-12-15"));
                ClientSession.WaitFor(() => main.CurrentPackage == null);

                JObject archive = Archive(package);
                // Completion in disconnected mode leaves the archive marked ReadyForCompletion.
                // One document covers both pages, and the indexed customer name appears somewhere
                // in the archive JSON.
                Assert.Equal(PackageStatus.PackageStates.ReadyForCompletion, archive["status"].ToObject<PackageStatus.PackageStates>());
                Assert.Single((JArray)archive["documents"]);
                Assert.Contains("Ann", archive.ToString());
                // The signed PDF: both pages, with the signature data attached.
                byte[] signedPdf = (byte[])archive["documents"][0]["file"];
                // Json.NET converts the base64 string in file to bytes. PdfSharp opens them in
                // Import mode only to count pages, and the raw bytes are then searched for an
                // embedded file entry.
                Assert.Equal(2, PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(signedPdf), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount);
                Assert.Contains("/EmbeddedFile", System.Text.Encoding.ASCII.GetString(signedPdf));
                // The package's working file can disappear later than the package closes, so the
                // test waits for it.
                ClientSession.WaitFor(() => !File.Exists(package.PackageFilePath));
                session.Close();
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("SystemType=TopazTablet")]
        public void MouseStrokesOnTheSamplePadOrTheGemViewSignWithATransparentGround(string tabletIni)
        {
            using (var session = new ClientSession(startServer: false))
            {
                session.PutFormCacheInPlace();
                // The null case keeps the default pad. The other installs a tablet settings file
                // whose SystemType makes the signature form use its GemView control, which the
                // test then draws on.
                if (tabletIni != null)
                    selbeVio.SignatureAcquisition.SignatureDeviceTools.CopyConfigFile(7, tabletIni, TabletTools.TabletSettingsPath);
                string pdf = session.WritePdf("agreement.pdf", 2);

                session.Start($"?disconnectedmode=1&signer=customer:1&open={pdf}");

                MainForm main = ClientSession.WaitForForm<MainForm>(m => m.CurrentPackage != null);
                main.BeginInvoke((Action)main.SignToolStripButton.PerformClick);
                SignatureForm signatureForm = ClientSession.WaitForForm<SignatureForm>(f => f.ActiveArea?.SignedStatus == PageSignature.SignedStatusEnum.Signing);
                PageSignature area = signatureForm.ActiveArea;
                Control pad = tabletIni == null ? (Control)signatureForm.AcquisitionControl1.SigPlus : signatureForm.AcquisitionControl1.SigPlusGemView;
                // One stroke through three points, drawn with the acquisition tests' helper on
                // whichever pad control was chosen.
                ClientSession.OnUi(signatureForm, () => SignatureAcquisition.AcquisitionControlTests.DrawStroke(pad, new Point(10, 10), new Point(50, 40), new Point(90, 12)));
                ClientSession.WaitFor(() => signatureForm.AcceptSignatureButton.Enabled);
                ClientSession.OnUi(signatureForm, signatureForm.AcceptSignatureButton.PerformClick);

                ClientSession.WaitFor(() => area.SignedStatus == PageSignature.SignedStatusEnum.Signed);
                using (var image = new Bitmap(new MemoryStream(area.ImageBytes)))
                {
                    // Pixels along the image's middle row: an alpha of 255 shows ink and an alpha
                    // of 0 shows the ground left transparent, so the stroke must cross that row.
                    var alphas = Enumerable.Range(0, image.Width).Select(x => image.GetPixel(x, image.Height / 2).A).ToList();
                    Assert.Contains((byte)255, alphas);
                    Assert.Contains((byte)0, alphas);
                }
                // Cancel ends signing with the remaining areas unsigned, and the session can then
                // close.
                ClientSession.OnUi(signatureForm, signatureForm.CancelToolStripButton.PerformClick);
                ClientSession.WaitFor(() => !Application.OpenForms.OfType<SignatureForm>().Any());
                session.Close();
            }
        }

        [Theory]
        [InlineData("1")]
        [InlineData("sample FORM set")]
        public void TheFormSetOptionPicksTheFormSetByIdOrName(string formSet)
        {
            using (var session = new ClientSession(startServer: false))
            {
                // Without a key form the client cannot recognize the form set by itself, so only
                // the formset option picks it. The theory gives it by id and by a name differing
                // from "Sample form set" only in case, which must still match.
                session.PutFormCacheInPlace(NoKeyForm);
                string pdf = session.WritePdf("agreement.pdf", 2);

                session.Start($"?disconnectedmode=1&formset={formSet}&signer=customer:2&open={pdf}");

                MainForm main = ClientSession.WaitForForm<MainForm>(m => m.CurrentPackage != null);
                Assert.Equal(1, main.CurrentPackage.FormSetClass.id);
                // signer=customer:2 sets the Customer's signer count on the chosen form set.
                Assert.Equal(2, main.CurrentPackage.FormSetClass.DocumentSigners.Single(s => s.SignerType == "Customer").SignerCount);
                session.Close();
            }
        }

        [Fact]
        public void AnUnrecognizedFormSetIsPickedByTheUserAndRememberedAndHoldKeepsThePackage()
        {
            using (var session = new ClientSession(startServer: false))
            {
                session.PutFormCacheInPlace(NoKeyForm);
                // Reset, so the check below shows the user's choice was stored rather than left
                // over from an earlier run.
                selbeVio.eSign.Properties.Settings.Default.LastFormSet = 0;
                string pdf = session.WritePdf("agreement.pdf", 2);

                session.Start($"?disconnectedmode=1&formset=unknown&{Attributes}&open={pdf}");

                // The dialog is used only once it has settled: the first form set selected, its
                // two signer rows listed and Select enabled.
                SelectFormSetForm select = ClientSession.WaitForForm<SelectFormSetForm>(f => f.FormSetComboBox.SelectedIndex == 0 && f.SignerDataGridView.Rows.Count == 2 && f.SelectFormButton.Enabled);
                ClientSession.OnUi(select, select.SelectFormButton.PerformClick);
                MainForm main = ClientSession.WaitForForm<MainForm>(m => m.CurrentPackage != null);
                Package package = main.CurrentPackage;
                Assert.Equal(1, selbeVio.eSign.Properties.Settings.Default.LastFormSet);
                Assert.Equal(new[] { 1, 2 }, package.Pages.OrderBy(p => p.Key).Select(p => p.Value.Form.id));

                // Hold asks only for the account number here, and a one-digit value is accepted.
                ClientSession.OnUi(main, () => main.ShowPage(2));
                main.BeginInvoke((Action)main.HoldToolStripButton.PerformClick);
                Assert.Empty(Index("Account number", "1"));
                ClientSession.WaitFor(() => main.CurrentPackage == null);
                Assert.Equal(PackageStatus.PackageStates.OnHold, Archive(package)["status"].ToObject<PackageStatus.PackageStates>());
                session.Close();
            }
        }

        /// <summary>Page 2 fitting form 1 as well, or a form cache cut short: either way no page gets a form.</summary>
        [Theory]
        [InlineData("\"pageOrderNumber\": 2", "\"pageOrderNumber\": 1", "Page Recognition")]
        [InlineData("[", "[{", null)]
        public void APageThatFitsTwoFormsIsReportedAndAPageThatFitsNoneOrACorruptFormCacheHasNoForm(string text, string cachedText, string message)
        {
            using (var session = new ClientSession(startServer: false))
            {
                // Each case rewrites the cache text. Page order 2 becomes 1, so both forms claim
                // page 1 and the client shows a Page Recognition message. Or every "[" becomes
                // "[{", which breaks the JSON and shows no message. Either way every page ends up
                // without a form.
                session.PutFormCacheInPlace(forms => forms.Replace(text, cachedText));
                string pdf = session.WritePdf("agreement.pdf", 2);

                session.Start($"?disconnectedmode=1&formset=1&signer=customer:1&open={pdf}");

                if (message != null)
                    Assert.Equal(message, ClientSession.AnswerMessageBox());
                MainForm main = ClientSession.WaitForForm<MainForm>(m => m.CurrentPackage != null);
                Assert.All(main.CurrentPackage.Pages.Values, p => Assert.Null(p.Form));
                session.Close();
            }
        }

        [Fact]
        public void CancelAtTheUnrecognizedFirstPageKeepsThePackageOpen()
        {
            using (var session = new ClientSession(startServer: false))
            {
                session.PutFormCacheInPlace(ByBarcode);
                // Page 1 has no barcode. Page 2 gets "010" + 1 + "1234567890" = "01011234567890"
                // and page 3 gets "01021234567890", pages 01 and 02 of type 01 for the same
                // account.
                string pdf = session.WritePdf("agreement.pdf", 3, page => page == 1 ? null : $"010{page - 1}1234567890");

                session.Start($"?disconnectedmode=1&qalevel=2&formset=1&signer=customer:1&{Attributes}&open={pdf}");

                MainForm main = ClientSession.WaitForForm<MainForm>(m => m.CurrentPackage != null);
                SignAll(main, 3);
                ClientSession.OnUi(main, () => main.ShowPage(3));
                main.BeginInvoke((Action)main.CompleteToolStripButton.PerformClick);
                // Completing with an unrecognized page opens a box found by its title and closed
                // through its Cancel button.
                Form box = ClientSession.WaitForForm<Form>(f => f.Text == "Unrecognized Documents");
                ClientSession.OnUi(box, box.Controls.OfType<Button>().Single(b => b.Text == "Cancel").PerformClick);

                // DoEvents on the UI thread lets the client finish handling the cancel before the
                // package is checked.
                ClientSession.OnUi(main, () => Application.DoEvents());
                Assert.NotNull(main.CurrentPackage);
                session.Close();
            }
        }

        [Fact]
        public void AFormSetThatCannotBeFetchedLeavesOKDisabled()
        {
            using (var session = new ClientSession(startServer: false))
            {
                session.PutFormCacheInPlace(NoKeyForm);
                // Without the form set's file, fetching form set 1 fails. The client shows Forms
                // Error, and the selection dialog has nothing selected, so Select stays disabled.
                File.Delete(Path.Combine(EsignEnvironment.FormsPath, "formset_1.json"));
                string pdf = session.WritePdf("agreement.pdf", 2);

                session.Start($"?disconnectedmode=1&open={pdf}");

                Assert.Equal("Forms Error", ClientSession.AnswerMessageBox());
                SelectFormSetForm select = ClientSession.WaitForForm<SelectFormSetForm>(f => f.FormSetComboBox.Enabled);
                Assert.Equal(-1, select.FormSetComboBox.SelectedIndex);
                Assert.False(select.SelectFormButton.Enabled);
                ClientSession.OnUi(select, select.Close);
                session.Close();
            }
        }

        [Fact]
        public void BarcodedPagesAreSplitIntoDocumentsWhereAFormBeginsANewDocument()
        {
            using (var session = new ClientSession(startServer: false))
            {
                // The barcode alone picks each page's form. In the PDF below, page % 2 gives page
                // 1 "01011234567890", page 2 "01021234567890", and the same again for pages 3 and
                // 4.
                session.PutFormCacheInPlace(ByBarcode);
                // Type 01, page 01 or 02, account 1234567890: two agreements of two pages.
                string pdf = session.WritePdf("agreements.pdf", 4, page => $"010{2 - page % 2}1234567890");

                session.Start($"?disconnectedmode=1&qalevel=2&signer=customer:1&{Attributes}&open={pdf}");

                MainForm main = ClientSession.WaitForForm<MainForm>(m => m.CurrentPackage != null);
                Package package = main.CurrentPackage;
                // Each page with form 1 starts a new document, so the four pages form two
                // agreements.
                Assert.Equal(new[] { 1, 2, 1, 2 }, package.Pages.OrderBy(p => p.Key).Select(p => p.Value.Form.id));
                // Six areas, three per agreement.
                SignAll(main, 6);
                ClientSession.OnUi(main, () => main.ShowPage(4));
                main.BeginInvoke((Action)main.CompleteToolStripButton.PerformClick);
                // No indexing box appears: the query gives two attributes and the barcodes give
                // the account number.
                ClientSession.WaitFor(() => main.CurrentPackage == null);

                JObject archive = Archive(package);
                Assert.Equal(2, ((JArray)archive["documents"]).Count);
                // The attributes field is a string; the second document's must hold the account
                // number taken from its barcode.
                Assert.Contains("1234567890", (string)archive["documents"][1]["attributes"]);
                session.Close();
            }
        }
    }
}
