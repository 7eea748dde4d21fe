/*
 * Calls the launcher's Main in-process with a single query-string argument, the way the printer
 * starts it, and checks its exit codes, its per-user list of start applications and the process it
 * starts. XDG_DATA_HOME is pointed at a temporary folder for each test and restored in Dispose, so
 * ConfigReader.AppConfigPath resolves there. App writes shell scripts that record their arguments
 * in a .args file, and StartedWith waits for that file. The collection keeps these tests from
 * running in parallel with others that change local application data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using selbeVio.eSign.Launcher;
using Xunit;

namespace selbeVio.Tests.Launcher
{
    /// <summary>
    /// Runs the launcher's Main as the printer starts it, with the per-user folder in a temp folder.
    /// </summary>
    [Collection("LocalApplicationData")]
    public class LauncherTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The previous value, possibly null, is kept so that Dispose restores the environment for
        /// later tests.
        /// </summary>
        private readonly string mOldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public LauncherTests()
        {
            Directory.CreateDirectory(mRoot);
            // Under Mono, local application data follows XDG_DATA_HOME, so the launcher's
            // configuration is written inside this test's folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(mRoot, "data"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", mOldDataHome);
            Directory.Delete(mRoot, true);
        }

        private static int Run(string args) => Program.Main(new[] { args });

        private string[][] ConfiguredApps()
        {
            var doc = new XmlDocument();
            doc.Load(ConfigReader.AppConfigPath);
            return doc.SelectNodes("configuration/applicationSettings/selbeVio.Launcher.Settings/startApplication").Cast<XmlElement>()
                .Select(e => new[] { e.GetAttribute("path"), e.GetAttribute("args"), e.GetAttribute("name") }).ToArray();
        }

        /// <summary>A start application: a script that writes the arguments it was started with.</summary>
        private string App(string name)
        {
            string path = Path.Combine(mRoot, name);
            // The script writes all its arguments into path.args. chmod is awaited so the script
            // is executable before any test starts it.
            File.WriteAllText(path, $"#!/bin/sh\necho \"$@\" > \"{path}.args\"\n");
            System.Diagnostics.Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return path;
        }

        private static string StartedWith(string app)
        {
            // Waits up to 100 × 100 ms, about ten seconds, for the started script to write its
            // file. ReadAllText throws if the file never appears.
            for (int i = 0; i < 100 && !File.Exists(app + ".args"); i++)
                Thread.Sleep(100);
            return File.ReadAllText(app + ".args").Trim();
        }

        private string Printed()
        {
            string file = Path.Combine(mRoot, "Printed Doc.pdf");
            File.WriteAllText(file, "%PDF-1.4");
            return file;
        }

        [Fact]
        public void AddStartApp_AddsTheEntry_AndAnEmptyPathExitsWith3()
        {
            string app = App("app.sh");

            // StartAppArgs=a=1 is stored as a=1, and the entry is named My App.
            Assert.Equal(0, Run($"AddStartApp={app}&StartAppArgs=a=1&StartAppName=My App"));
            Assert.Equal(new[] { new[] { app, "a=1", "My App" } }, ConfiguredApps());
            // An empty AddStartApp path exits with 3.
            Assert.Equal(3, Run("AddStartApp=&StartAppName=None"));
        }

        [Fact]
        public void AddStartApp_ReplacesTheEntryWithTheSamePathIgnoringCase()
        {
            string app = App("app.sh");
            string other = App("other.sh");
            Run($"AddStartApp={app}&StartAppName=First");
            // Without StartAppName, the entry is named from the file name without its extension,
            // here other.
            Run($"AddStartApp={other}");

            Assert.Equal(0, Run($"AddStartApp={app.ToUpper()}&StartAppName=Second"));

            // The matching entry is removed and re-added at the end with the new upper-case path
            // and name, after other.
            Assert.Equal(new[] { new[] { other, "", "other" }, new[] { app.ToUpper(), "", "Second" } }, ConfiguredApps());
        }

        [Fact]
        public void RemoveStartApp_RemovesThatEntry()
        {
            string app = App("app.sh");
            string other = App("other.sh");
            Run($"AddStartApp={app}");
            Run($"AddStartApp={other}");

            Assert.Equal(0, Run($"RemoveStartApp={app}"));

            Assert.Equal(new[] { other }, ConfiguredApps().Select(a => a[0]));
        }

        [Fact]
        public void AConfigurationWithoutSettingsIsRebuiltFromTheDefault()
        {
            string app = App("app.sh");
            Run($"AddStartApp={app}");
            // The configuration is overwritten with one that has no settings section, so the next
            // run must rebuild it.
            File.WriteAllText(ConfigReader.AppConfigPath, "<configuration />");

            Assert.Equal(0, Run($"AddStartApp={app}&StartAppName=Again"));

            Assert.Equal(new[] { new[] { app, "", "Again" } }, ConfiguredApps());
        }

        [Fact]
        public void AddStartApp_OnTheFirstRun_CreatesTheConfiguration()
        {
            // Log is initialized here because ConfigReader is called directly rather than through
            // Main.
            Log.Initialize();
            string app = App("app.sh");

            Assert.Equal(Program.ExitCode.ExitNoError, ConfigReader.AddStartAppToConfig(app, "", "My App"));

            Assert.Equal(new[] { new[] { app, "", "My App" } }, ConfiguredApps());
        }

        [Fact]
        public void Open_RenamesThePrintedFileAndStartsTheNamedApplicationWithIt()
        {
            string printed = Printed();
            string app = App("app.sh");

            // Each parameter is passed on URL-encoded, so Copies=a b arrives as a+b, and the
            // printed file is renamed with _1 before its extension.
            Assert.Equal(0, Run($"Open={printed}&StartApplication={app}&Copies=a b"));

            string renamed = Path.Combine(mRoot, "Printed Doc_1.pdf");
            Assert.False(File.Exists(printed));
            Assert.True(File.Exists(renamed));
            Assert.Equal($"?Open={HttpUtility.UrlEncode(renamed)}&StartApplication={HttpUtility.UrlEncode(app)}&Copies=a+b", StartedWith(app));
        }

        [Fact]
        public void Open_WaitsForAFileNotYetPrinted_ThenRenamesIt()
        {
            string printed = Path.Combine(mRoot, "Late.pdf");
            string app = App("app.sh");
            // The printed file appears only after 3 seconds, while Run is already waiting for it.
            System.Threading.Tasks.Task.Delay(3000).ContinueWith(_ => File.WriteAllText(printed, "%PDF-1.4"));

            Assert.Equal(0, Run($"Open={printed}&StartApplication={app}"));

            Assert.StartsWith($"?Open={HttpUtility.UrlEncode(Path.Combine(mRoot, "Late_1.pdf"))}&", StartedWith(app));
        }

        [Fact]
        public void Open_StartsTheOneConfiguredApplicationWithItsArguments()
        {
            string app = App("app.sh");
            Run($"AddStartApp={app}&StartAppArgs=mode=sign");

            Assert.Equal(0, Run($"Open={Printed()}"));

            // The configured args are appended encoded, so mode=sign arrives as mode%3dsign after
            // the renamed file.
            Assert.EndsWith("Doc_1.pdf&mode%3dsign", StartedWith(app));
        }

        [Fact]
        public void Open_ExitsWith1WhenTheApplicationCannotStart()
        {
            // A start application that cannot be started makes Main exit with 1.
            Assert.Equal(1, Run($"Open={Printed()}&StartApplication={Path.Combine(mRoot, "missing.exe")}"));
        }

        [Fact]
        public void Open_WithTwoConfiguredApplications_StartsTheOneChosenInTheDialog()
        {
            string first = App("first.sh");
            string second = App("second.sh");
            Run($"AddStartApp={first}&StartAppName=First");
            Run($"AddStartApp={second}&StartAppName=Second");
            // Run blocks in the chooser dialog, so a separate thread waits up to 200 × 100 ms for
            // the dialog to be visible, then picks the second entry on the dialog's thread.
            var chooser = new Thread(() =>
            {
                StartApplication dialog = null;
                for (int i = 0; i < 200 && dialog == null; i++, Thread.Sleep(100))
                    dialog = Application.OpenForms.OfType<StartApplication>().FirstOrDefault(f => f.Visible);
                dialog.Invoke((Action)(() =>
                {
                    Assert.Equal(new object[] { "First", "Second" }, dialog.ApplicationsComboBox.Items.Cast<object>());
                    dialog.ApplicationsComboBox.SelectedIndex = 1;
                    dialog.SelectApplicationButton.PerformClick();
                }));
            });
            chooser.Start();

            Assert.Equal(0, Run($"Open={Printed()}"));

            // Join lets the chooser thread finish, so the second script's output can be checked
            // and the first script shown as never started.
            chooser.Join();
            Assert.StartsWith("?Open=", StartedWith(second));
            Assert.False(File.Exists(first + ".args"));
        }

        [Fact]
        public void ASecondLauncherExitsWith2()
        {
            // Holding this named mutex makes the launcher find a running instance and exit with 2.
            // The finally block releases it so that later tests can run.
            var running = new Mutex(true, "a165e49f-5779-48c7-a75e-ccb52622660d");
            try
            {
                Assert.Equal(2, Run($"Open={Printed()}"));
            }
            finally
            {
                running.ReleaseMutex();
                running.Dispose();
            }
        }
    }
}
