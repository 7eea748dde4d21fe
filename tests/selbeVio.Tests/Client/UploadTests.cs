/*
 * Drives the client's upload path end to end. QueuePackage writes an Archive.json into a receipt
 * folder under the archive path, the client's PackageManager loads those at start, and the tests
 * then switch the connection state on the UI thread so the packages are sent. The tests cover
 * cancelling a queued package from the status grid, a server refusal whose message stays on the
 * package and in the uploader log, the remote-signing status form's polling of get-status, a
 * second process handing its command line to the running client, and zipped diagnostics posted to
 * the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using selbeVio.eSign;
using selbeVio.eSign.PackageUploader;
using Xunit;

namespace selbeVio.Tests.Client
{
    /// <summary>
    /// The upload of completed packages to the server stand-in. The licence stand-in refuses, so
    /// each test signs in (the session cookie), then sets the connection state itself.
    /// </summary>
    public class UploadTests
    {
        /// <summary>A completed package waiting in the upload queue, as ArchiveTools leaves it.</summary>
        private static string QueuePackage(string receiptNumber, int formSetId, string more = "")
        {
            string folder = Path.Combine(ArchiveTools.ArchivePath, receiptNumber);
            Directory.CreateDirectory(folder);
            // The more text is spliced into the object just before the closing brace, so it must
            // begin with a comma, as in ,"oleProfileId":7 from the status-form test.
            File.WriteAllText(Path.Combine(folder, "Archive.json"), $"{{\"receiptNumber\":\"{receiptNumber}\",\"formSetId\":{formSetId},\"formSetName\":\"Sample form set\",\"status\":2{more}}}");
            return folder;
        }

        /// <summary>Starts the client signed in to the stand-in, past the licence refusal.</summary>
        private static MainForm StartSignedIn(ClientSession session, string options = "")
        {
            session.Start($"?serverurl={session.ServerUrl}&userid=demo&password=demo{options}");
            // The licence call after sign-in is refused, so exactly one message box titled Client
            // License must be dismissed before the main window can be awaited.
            Assert.Equal("Client License", ClientSession.AnswerMessageBox());
            return ClientSession.WaitForForm<MainForm>();
        }

        private static void Connect(MainForm main)
        {
            // Changes the connection state on the form's own UI thread. The upload test waits for
            // the queue to empty only after this call.
            ClientSession.OnUi(main, () => ServerTools.ServerConnectionStatus = ServerTools.ConnectionMode.ConnectedToServer);
        }

        [Fact]
        public void QueuedPackagesAreSentWhenConnectedUnlessCancelledAndARefusedOneStaysWithTheServersMessage()
        {
            using (var session = new ClientSession())
            {
                // The retry interval is static, so the one-second value holds for the rest of the
                // process, and the client retries quickly once connected.
                TransferManager.RetryInterval = TimeSpan.FromSeconds(1);
                // Form set 99 is the one the server refuses with "The form set does not exist.",
                // while form set 1 is accepted.
                QueuePackage("R-GOOD", 1);
                QueuePackage("R-REFUSED", 99);
                QueuePackage("R-CANCEL", 1);

                MainForm main = StartSignedIn(session);
                var packages = EsignEnvironment.PackageManager.Packages;
                // While disconnected, all three queued packages are loaded and sit in Error
                // because none can be sent yet.
                ClientSession.WaitFor(() => packages.Count == 3 && packages.All(p => p.Status == PackageManager.TransferStatus.Error));

                // Disconnected, every package stays queued; the user cancels one in the status form.
                main.BeginInvoke((Action)main.StatusToolStripButton.PerformClick);
                StatusForm status = ClientSession.WaitForForm<StatusForm>();
                // Find with false searches only the form's direct children, so the grid and the
                // cancel button must sit directly on StatusForm.
                var grid = (DataGridView)status.Controls.Find("PackageDataGridView", false).Single();
                ClientSession.OnUi(status, () =>
                {
                    // Selection is cleared first so that the cancel button acts on the R-CANCEL
                    // row alone.
                    grid.ClearSelection();
                    grid.Rows.Cast<DataGridViewRow>().Single(r => ((QueuedPackage)r.DataBoundItem).ReceiptNumber == "R-CANCEL").Selected = true;
                });
                // BeginInvoke returns at once, because the click opens a modal confirmation that
                // AnswerMessageBox then answers from this thread.
                status.BeginInvoke((Action)((Button)status.Controls.Find("CancelPackageButton", false).Single()).PerformClick);
                Assert.Equal("Cancel Package Confirmation", ClientSession.AnswerMessageBox());
                ClientSession.WaitFor(() => packages.Single(p => p.ReceiptNumber == "R-CANCEL").Status == PackageManager.TransferStatus.Cancelled);
                // Out of the upload queue, so the next start does not queue it again.
                Assert.False(Directory.Exists(Path.Combine(ArchiveTools.ArchivePath, "R-CANCEL")));

                Connect(main);
                // Once sent, R-GOOD leaves the package list, its folder moves under Processed, and
                // the server's saved 1.json contains its receipt number.
                ClientSession.WaitFor(() => packages.All(p => p.ReceiptNumber != "R-GOOD"));
                Assert.True(Directory.Exists(Path.Combine(ArchiveTools.ArchivePath, "Processed", "R-GOOD")));
                Assert.Contains("R-GOOD", File.ReadAllText(Path.Combine(session.Data, "packages", "1.json")));
                var refused = packages.Single(p => p.ReceiptNumber == "R-REFUSED");
                // The refused package returns to Error, with the server's validation text on
                // UploadException. Comparing the null-conditional result with true keeps the wait
                // false until an exception exists.
                ClientSession.WaitFor(() => refused.Status == PackageManager.TransferStatus.Error && refused.UploadException?.Message.Contains("package.formSetId: The form set does not exist.") == true);
                Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => r.Cells["UploadException"].FormattedValue.ToString().Contains("The form set does not exist."));
                Assert.Equal(PackageManager.TransferStatus.Cancelled, packages.Single(p => p.ReceiptNumber == "R-CANCEL").Status);
                // No package file saved by the server mentions R-CANCEL, so the cancelled package
                // was never uploaded.
                Assert.DoesNotContain("R-CANCEL", string.Join("", Directory.GetFiles(Path.Combine(session.Data, "packages")).Select(File.ReadAllText)));

                session.Close();
                // The refusal message must also reach the uploader's own log directory, which is
                // read after Close.
                Assert.Contains("The form set does not exist.", string.Join("", Directory.GetFiles(EsignEnvironment.PackageManager.Logger.LogDirectory).Select(File.ReadAllText)));
            }
        }

        [Fact]
        public void TheStatusFormPollsARemoteSigningPackageUntilReadyOrGivesUpWhileItIsPendingOrItsStatusFails()
        {
            using (var session = new ClientSession())
            {
                MainForm main = StartSignedIn(session);
                Connect(main);
                // PackageUrl is non-public, so it is read by reflection. The test waits for it to
                // become non-null before checking the page.
                PropertyInfo packageUrl = typeof(OLEStatusForm).GetProperty("PackageUrl", BindingFlags.Instance | BindingFlags.NonPublic);
                // The server loses the "lost" package once it is saved, so its status request gets a 404.
                EsignEnvironment.PackageManager.OnPackageSent += result => { if (result.ReceiptNumber == "R-lost") File.Delete(Path.Combine(session.Data, "packages", result.PackageId + ".json")); };

                // Each pass writes the status the server will report, queues a package with an OLE
                // profile, and opens the status form modally on the UI thread.
                foreach (string state in new[] { "ready", "pending", "lost" })
                {
                    File.WriteAllText(Path.Combine(session.Data, "status.txt"), state);
                    // As MainForm completes a package with an OLE profile: queued, then the status form.
                    string folder = QueuePackage("R-" + state, 1, ",\"oleProfileId\":7");
                    main.BeginInvoke((Action)(() =>
                    {
                        EsignEnvironment.PackageManager.Add(folder);
                        using (var form = new OLEStatusForm())
                            form.ShowDialog(main);
                    }));
                    OLEStatusForm status = ClientSession.WaitForForm<OLEStatusForm>();
                    ClientSession.WaitFor(() => packageUrl.GetValue(status) != null, 40);
                    // Only the ready package ends on its work-item view page (id 1). Both pending
                    // and lost end on the inbox page, so id is not used in those URLs.
                    long id = state == "ready" ? 1 : 2;
                    Assert.Equal(state == "ready" ? $"{session.ServerUrl}/work-item/view/{id}" : $"{session.ServerUrl}/work-item/inbox", packageUrl.GetValue(status));
                    ClientSession.OnUi(status, status.Close);
                    ClientSession.WaitFor(() => !status.Visible);
                }
                // Three get-status/1/2 requests in order show that the pending package was polled
                // repeatedly. The get-status/1/3 request getting 404 is the lost one.
                session.AssertServerLog($"GET /api/package/get-status/1/2 -> 200(.|\n)*GET /api/package/get-status/1/2 -> 200(.|\n)*GET /api/package/get-status/1/2 -> 200");
                session.AssertServerLog("GET /api/package/get-status/1/3 -> 404");
                session.Close();
            }
        }

        [Fact]
        public void ASecondLaunchHandsItsCommandLineToTheRunningClientWhichOpensTheDocument()
        {
            using (var session = new ClientSession(startServer: false))
            {
                session.PutFormCacheInPlace();
                session.Start("?disconnectedmode=1");
                MainForm main = ClientSession.WaitForForm<MainForm>();
                string pdf = session.WritePdf("Second/Agreement.pdf", 2);

                // Launches a second client process under mono with its own command line. It must
                // exit within 60000 ms, having passed its parameters to the running client.
                var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "selbeVio.eSign.exe")}\" \"?disconnectedmode=1&formset=1&signer=customer:2&open={pdf}\"") { UseShellExecute = false };
                using (Process second = Process.Start(start))
                    Assert.True(second.WaitForExit(60000));

                ClientSession.WaitFor(() => main.CurrentPackage != null, 60);
                // The running client now holds the second launch's parameters: formset=1, and
                // signer=customer:2 gives two Customer signers on the opened package.
                Assert.Equal("1", EsignEnvironment.QueryStringParams["formset"]);
                Assert.Equal(2, main.CurrentPackage.FormSetClass.DocumentSigners.Single(s => s.SignerType == "Customer").SignerCount);
                session.Close();
            }
        }

        [Fact]
        public void DiagnosticsZipTheClientAndUploaderLogsToTheServer()
        {
            using (var session = new ClientSession())
            {
                MainForm main = StartSignedIn(session);
                Connect(main);
                bool sent = false;
                // The flag is set from the DiagnosticsSent event and polled below.
                Log.DiagnosticsSent += (sender, e) => sent = true;

                // What Splash does when the licence answer asks for diagnostics.
                ClientSession.OnUi(main, Log.SendDiagnostics);

                ClientSession.WaitFor(() => sent);
                session.AssertServerLog("POST /api/client/store-diagnostics -> 200");
                string zip = Directory.GetFiles(Path.Combine(session.Data, "diagnostics")).Single();
                // A zip archive begins with the bytes PK, so this checks that the server stored a
                // zip.
                Assert.StartsWith("PK", File.ReadAllText(zip));
                session.Close();
            }
        }
    }
}
