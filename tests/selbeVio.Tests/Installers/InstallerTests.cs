/*
 * Runs each printer and launcher installer through a copied InstallHost.exe in a child mono
 * process. A temporary root folder holds the child's home, registry, driver folder, launchers path
 * and install path. The constructor copies the printer config utility and InstallHost, writes a
 * driver version, and writes an app config that points InstallHost at these folders. Host runs one
 * installer with /NAME=value arguments and returns its exit code and captured output, and Setting
 * reads a value from a .printer XML file.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace selbeVio.Tests.Installers
{
    /// <summary>
    /// Runs the installers as an installer would: "MONO_IOMAP=all mono InstallHost.exe installer /NAME=value [/u]", in a child
    /// process whose home, registry, driver folder and INSTALLPATH are temporary folders.
    /// </summary>
    [Collection("Installers")]
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// Installer assembly file names, resolved next to the test binaries in Host.
        /// </summary>
        const string Esign = "eSignPrinterInstaller.dll", Receipt = "eReceiptPrinterInstaller.dll";
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A random name per test instance, so each test's install, driver and registry folders
        /// start empty.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "installers-" + Path.GetRandomFileName());
        string Driver => Path.Combine(root, "driver");
        string InstallPath => Path.Combine(root, "install");
        string Launchers => Path.Combine(root, "launchers");

        public InstallerTests()
        {
            Directory.CreateDirectory(Driver);
            Directory.CreateDirectory(InstallPath);
            File.Copy(Path.Combine(Bin, "zvprtcfg_win32_x64.exe"), Path.Combine(Driver, "zvprtcfg_win32_x64.exe"));
            File.WriteAllText(Path.Combine(Driver, "version.txt"), "5.0.12.8");
            File.Copy(Path.Combine(Bin, "InstallHost.exe"), Path.Combine(root, "InstallHost.exe"));
            // Because the file is named InstallHost.exe.config beside the copied host, it becomes
            // the host's app config, which supplies the printer folder and launchers path.
            File.WriteAllText(Path.Combine(root, "InstallHost.exe.config"), "<configuration><appSettings>"
                + $"<add key=\"selbeVioPrinterPath\" value=\"{Driver}\" /><add key=\"LaunchersPath\" value=\"{Launchers}\" />"
                + "</appSettings></configuration>");
        }

        public void Dispose() => Directory.Delete(root, true);

        (int code, string errors) Host(string installer, params string[] parameters)
        {
            // Every argument, including the host and installer paths, is wrapped in double quotes
            // so that paths containing spaces stay single arguments.
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(root, "InstallHost.exe"), Path.Combine(Bin, installer) }.Concat(parameters).Select(a => $"\"{a}\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // MONO_IOMAP=all lets the installers' backslash, case-insensitive paths resolve on
            // disk.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // HOME and MONO_REGISTRY_PATH keep per-user files and the Mono registry under root.
            // Removing the XDG variables makes the child derive its data and config folders from
            // that HOME.
            start.EnvironmentVariables["HOME"] = root;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (Process host = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is drained, so
                // neither pipe can fill and stall the child. Both texts are joined for assertion
                // messages.
                string errors = host.StandardError.ReadToEndAsync().Result + host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                return (host.ExitCode, errors);
            }
        }

        void Installed(string installer, params string[] parameters)
        {
            var result = Host(installer, parameters);
            // On failure the assertion message shows the host's captured output.
            Assert.True(result.code == 0, result.errors);
        }

        string Setting(string printer, string table, string key)
        {
            DataSet settings = new DataSet();
            settings.ReadXml(Path.Combine(Driver, printer + ".printer"));
            // The .printer file is loaded as a DataSet. The first row of the table whose Key
            // matches supplies Value, and indexing [0] throws if no row matches.
            return (string)settings.Tables[table].Select($"Key = '{key}'")[0]["Value"];
        }

        string[] Printers => Directory.GetFiles(Driver, "*.printer").Select(Path.GetFileNameWithoutExtension).ToArray();

        [Fact]
        public void EsignInstall_AddsThePrinterThatStartsTheLauncher_OnceWhenRunTwice()
        {
            Installed(Esign, "/INSTALLPATH=" + InstallPath);
            // Running the install twice must still leave exactly one printer.
            Installed(Esign, "/INSTALLPATH=" + InstallPath);

            Assert.Equal(new[] { "selbeVio.eSign" }, Printers);
            // The printer starts the launcher from an eSign subfolder of the configured launchers
            // path, passing the printed file through ?open=.
            Assert.Equal(Path.Combine(Launchers, "eSign\\selbeVio.eSign.Launcher.exe"), Setting("selbeVio.eSign", "App", "name"));
            Assert.Equal("?open=[%file]", Setting("selbeVio.eSign", "App", "parameters"));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(InstallPath, "InstallLogs"), "*.log"));
        }

        [Theory]
        [InlineData("5.0.9.0", false)]
        [InlineData("5.0.12.8", true)]
        [InlineData("5.1.0.0", true)]
        public void EsignInstall_RemovesOtherPrintersOnlyWhenTheDriverIsOlder(string driverVersion, bool kept)
        {
            File.WriteAllText(Path.Combine(Driver, "version.txt"), driverVersion);
            File.WriteAllText(Path.Combine(Driver, "Other.printer"), "<Settings />");

            Installed(Esign, "/INSTALLPATH=" + InstallPath);

            Assert.Equal(kept, Printers.Contains("Other"));
            Assert.Contains("selbeVio.eSign", Printers);
        }

        [Theory]
        [InlineData(Esign)]
        [InlineData(Receipt)]
        public void Install_WithoutInstallPath_FailsWithItsInstallException(string installer)
        {
            var result = Host(installer);

            Assert.NotEqual(0, result.code);
            // The message surfaces as an InstallException thrown from BeforeInstall, and no
            // .printer file is left behind.
            Assert.Contains("InstallException: Unexpected exception in BeforeInstall(): INSTALLPATH parameter is not specified", result.errors);
            Assert.Empty(Printers);
        }

        [Fact]
        public void ReceiptUninstall_WithoutInstallPath_FailsWithItsMessageAndKeepsThePrinter()
        {
            Installed(Receipt, "/INSTALLPATH=" + InstallPath);

            // An uninstall with /u but no INSTALLPATH must fail and leave the installed printer in
            // place.
            var result = Host(Receipt, "/u");

            Assert.NotEqual(0, result.code);
            Assert.Contains("INSTALLPATH parameter is not specified", result.errors);
            Assert.NotEmpty(Printers);
        }

        // Job 2: CheckForPrinter asks PrinterSettings.InstalledPrinters, which under Mono lists CUPS printers
        // only, so the update branch is not reached here; this runs its config utility as that branch does.
        [Fact]
        public void EsignUpdate_ConfigUtilitySetsThePrintersLauncherPath()
        {
            Installed(Esign, "/INSTALLPATH=" + InstallPath);
            string launcher = Path.Combine(root, "new launchers", "selbeVio.eSign.Launcher.exe");

            // The config utility takes the printer name and an app.name="path" argument whose path
            // contains a space. The parameters setting must stay unchanged.
            Process update = Process.Start(Path.Combine(Driver, "zvprtcfg_win32_x64.exe"), string.Format("{0} app.name=\"{1}\"", "selbeVio.eSign", launcher));

            Assert.True(update.WaitForExit(10000));
            Assert.Equal(launcher, Setting("selbeVio.eSign", "App", "name"));
            Assert.Equal("?open=[%file]", Setting("selbeVio.eSign", "App", "parameters"));
        }

        [Fact]
        public void ReceiptInstall_AddsItsTextPrinter_AndUninstallRemovesIt()
        {
            Installed(Receipt, "/INSTALLPATH=" + InstallPath);
            // The receipt printer has text output enabled through enabletextout in its Text table.
            Assert.Equal("1", Setting("iDentifi.eReceipt", "Text", "enabletextout"));

            Installed(Receipt, "/INSTALLPATH=" + InstallPath, "/u");
            Assert.Empty(Printers);
        }

        [Fact]
        public void LauncherInstall_UpgradesEachProfilesConfigurationAndRemovesOldShortcuts()
        {
            string profile = Path.Combine(root, "profile");
            // A Mono registry key stored as a folder with values.xml: the installer finds the
            // user's profile folder through ProfileImagePath in this profile list entry.
            string key = Path.Combine(root, "registry", "LocalMachine", "software", "microsoft", "windows nt", "currentversion", "profilelist", "s-1-5-21-1001");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), $"<values><value name=\"ProfileImagePath\" type=\"string\">{profile}</value></values>");
            // The installer's Windows paths (backslashes) reach these folders through MONO_IOMAP=all.
            string shortcuts = Path.Combine(profile, "AppData", "Roaming", "Microsoft", "Windows", "Start Menu", "Programs", "Ixveren Business Systems", "iDentifi.Net");
            string config = Path.Combine(profile, "AppData", "Local", "iDentifi.Net", "iDentifi.Launcher", "iDentifi.eSign.Launcher.exe.config");
            Directory.CreateDirectory(shortcuts);
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.WriteAllText(Path.Combine(shortcuts, "iDentifi.eSign.appref-ms"), "");
            // The starting config has an eSign entry with an old path, followed by an unrelated
            // entry.
            File.WriteAllText(config, "<configuration><applicationSettings><iDentifi.Launcher.Settings>"
                + "<startApplication name=\"iDentifi.eSign\" path=\"old.exe\" args=\"\" /><startApplication name=\"Other\" path=\"other.exe\" args=\"\" />"
                + "</iDentifi.Launcher.Settings></applicationSettings></configuration>");

            Installed("selbeVio.eSign.Launcher.exe", "/INSTALLPATH=" + InstallPath);

            // The old shortcut folder is removed entirely, not just its .appref-ms file.
            Assert.False(Directory.Exists(shortcuts));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(config));
            // After the upgrade, the unrelated entry comes first and the eSign entry follows, with
            // its path now under the profile's AppData.
            var apps = doc.SelectNodes("configuration/applicationSettings/iDentifi.Launcher.Settings/startApplication").Cast<XmlElement>().ToArray();
            Assert.Equal(new[] { "Other", "iDentifi.eSign" }, apps.Select(a => a.GetAttribute("name")));
            Assert.StartsWith(Path.Combine(profile, "AppData"), apps[1].GetAttribute("path"));
        }
    }
}
