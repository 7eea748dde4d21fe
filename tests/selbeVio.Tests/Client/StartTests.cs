/*
 * Starts the client in-process through ClientSession with a query-string command line and checks
 * where each start ends up. Disconnected mode goes straight to the main window, creates the
 * packages and processed-archive folders and logs its start without calling any /api/ route. A
 * sign-in whose licence request is refused shows one message box and leaves the client
 * disconnected with an invalid licence. Cached web data is used offline only when it was saved for
 * the same server URL.
 */
using System.IO;
using selbeVio.eSign;
using Xunit;

namespace selbeVio.Tests.Client
{
    public class StartTests
    {
        [Fact]
        public void DisconnectedMode_StartsToTheMainWindowWithoutAskingTheServer()
        {
            using (var session = new ClientSession())
            {
                session.Start("?disconnectedmode=1");

                MainForm main = ClientSession.WaitForForm<MainForm>();
                Assert.Equal("Disconnected", main.ConnectionStatusLabel.Text);
                Assert.True(Directory.Exists(Path.Combine(EsignEnvironment.LocalAppDataPath, "Packages")));
                Assert.True(Directory.Exists(Path.Combine(ArchiveTools.ArchivePath, "Processed")));
                // Only the first file the directory listing returns is read, so the start line
                // must be in that file.
                Assert.Contains("Starting: selbeVio.eSign", File.ReadAllText(Directory.GetFiles(Log.Logger.LogDirectory)[0]));
                // The session is closed before the server log is checked, so the check covers
                // every request of the run.
                session.Close();
                Assert.DoesNotContain("/api/", session.ServerLog);
            }
        }

        [Fact]
        public void TheLicenceRefusalIsShownAndTheClientRunsDisconnected()
        {
            using (var session = new ClientSession())
            {
                session.Start($"?serverurl={session.ServerUrl}&userid=demo&password=demo");

                Assert.Equal("Client License", ClientSession.AnswerMessageBox());
                MainForm main = ClientSession.WaitForForm<MainForm>();
                Assert.Equal(ServerTools.ConnectionMode.DisconnectedFromServer, ServerTools.ServerConnectionStatus);
                Assert.Equal(EsignEnvironment.LicenseStatus.Invalid, Program.ClientLicenceStatus);
                session.Close();
                // The pattern needs authentication before the licence request, with any text,
                // newlines included, between them. The absent get-alldata-esign call shows that no
                // data download followed the refusal.
                session.AssertServerLog("POST /api/auth/authenticate -> 200(.|\n)*POST /api/client/license-client -> 200");
                Assert.DoesNotContain("/api/client/get-alldata-esign", session.ServerLog);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Disconnected_TheWebDataComesFromTheCacheOfTheSameServer(bool sameServer)
        {
            // No server runs here. The cache file must be in place before Start so the client
            // finds it at launch.
            using (var session = new ClientSession(startServer: false))
            {
                Directory.CreateDirectory(EsignEnvironment.LocalAppDataPath);
                File.Copy(Path.Combine(session.Data, "alldata.json"), EsignEnvironment.WebDataPath);
                // When sameServer is false, the last server URL names a different address, so the
                // cached alldata.json must be ignored: 2 tablets for the same server, 0 otherwise.
                selbeVio.eSign.Properties.Settings.Default.LastServerUrl = sameServer ? session.ServerUrl : "http://127.0.0.1:1";

                session.Start("?disconnectedmode=1");

                ClientSession.WaitForForm<MainForm>();
                Assert.Equal(sameServer ? 2 : 0, ServerTools.AllData.tablets.Count);
                session.Close();
            }
        }
    }
}
