/*
 * Checks two process-level paths. First, the private static HandleException, called by reflection
 * on the main window's UI thread, must show ExceptionForm and log the error. Second, a separate
 * client process started with the installer's install argument must register its URL open command
 * and run its first-install hook. That process runs under mono with HOME and XDG_DATA_HOME pointed
 * into the session folder, so its registry and logs are read from there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using selbeVio.eSign;
using Xunit;

namespace selbeVio.Tests.Client
{
    public class ProgramEventTests
    {
        [Fact]
        public void AnUnhandledExceptionIsShownInTheExceptionForm()
        {
            using (var session = new ClientSession(startServer: false))
            {
                session.Start("?disconnectedmode=1");
                MainForm main = ClientSession.WaitForForm<MainForm>();
                // Found by name with non-public static flags; if the method is renamed this gives
                // null and the posted call fails.
                MethodInfo handleException = typeof(Program).GetMethod("HandleException", BindingFlags.Static | BindingFlags.NonPublic);

                // What the client's handlers of an unhandled exception do, on its UI thread.
                main.BeginInvoke((Action)(() => handleException.Invoke(null, new object[] { new InvalidOperationException("Broken state") })));
                // CanSelect is true only once the button and its parents are visible and enabled,
                // so the form is read only after it is fully shown.
                ExceptionForm form = ClientSession.WaitForForm<ExceptionForm>(f => f.OKButton.CanSelect);
                string details = null;
                ClientSession.OnUi(form, () =>
                {
                    details = form.ErrorRichTextBox.Text + form.MoreTextBox.Text;
                    form.OKButton.PerformClick();
                });
                ClientSession.WaitFor(() => !form.Visible);
                // The client exits after the form; here the test closes it instead, as the user would.
                ClientSession.OnUi(main, () => main.Enabled = true);
                session.Close();

                Assert.Contains("unexpected error", details);
                Assert.Contains("System.InvalidOperationException: Broken state", details);
                // Reads the first file in the log directory, so the logged message must be in that
                // file.
                Assert.Contains("Unhandled exception: Broken state", File.ReadAllText(Directory.GetFiles(Log.Logger.LogDirectory)[0]));
            }
        }

        [Fact]
        public void WithAutoUpdateTheInstallerEventRunsTheInstallHook()
        {
            using (var session = new ClientSession(startServer: false))
            {
                // The installer starts the client itself, with AutoUpdate on in its configuration.
                string client = Path.Combine(session.Root, "app", "client");
                ClientSession.CopyFolder(AppDomain.CurrentDomain.BaseDirectory, client);
                string config = Path.Combine(client, "selbeVio.eSign.exe.config");
                // Every False value in the config becomes True, AutoUpdate among them.
                File.WriteAllText(config, File.ReadAllText(config).Replace("<value>False</value>", "<value>True</value>"));
                // UseShellExecute must be false for the environment variables set next to reach
                // the process.
                var start = new ProcessStartInfo("mono", $"\"{Path.Combine(client, "selbeVio.eSign.exe")}\" --squirrel-install 1.2.3") { UseShellExecute = false };
                start.EnvironmentVariables["HOME"] = session.Root;
                start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(session.Root, "data");

                using (Process install = Process.Start(start))
                {
                    // A hung install fails here after a minute instead of blocking the run.
                    Assert.True(install.WaitForExit(60000));
                    Assert.Equal(0, install.ExitCode);
                }

                // Mono keeps its emulated registry as files under HOME/.mono/registry. This is the
                // open command of the selbevioesign URL class, and it must point at the copied
                // client.
                string command = File.ReadAllText(Path.Combine(session.Root, ".mono", "registry", "CurrentUser", "software", "classes", "selbevioesign", "shell", "open", "command", "values.xml"));
                Assert.Contains(Path.Combine(client, "selbeVio.eSign.exe"), command);
                Assert.Contains("OnInitialInstall() called.", File.ReadAllText(Directory.GetFiles(Path.Combine(session.Root, "data", "selbeVio.Net", "selbeVio.eSign", "Logs"))[0]));
            }
        }
    }
}
