/*
 * Locates the client's server address in an XML file and sets up per-user Windows integration: a
 * custom URI protocol handler, a logon Run entry, Start Menu shortcut paths and the process's
 * taskbar identity. Configuration lookup prefers a file under CommonApplicationData and falls back
 * to the machine-wide installer folder under the x86 Program Files folder. Registry changes go
 * under HKEY_CURRENT_USER, and the URI scheme and startup entries each have a remove method keyed
 * by the same scheme name. Shortcut paths combine a Programs folder, per-user or common, with a
 * Selbevio subfolder and a file named after a ClientApplication member.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;

namespace selbeVio.Common.ClientTools
{
    public class ClientEnvironment
    {
        /// <summary>
        /// Members without an explicit value take the previous member's value plus one, so
        /// eSignClient is 24 because eReceipt is 23; declaration order decides this, not the size
        /// of earlier values.
        /// </summary>
        public enum ClientApplication
        {
            Unknown = -1,
            eSign = 22,
            Scan = 27,
            eReceipt = 23,
            eSignClient
        }

        /// <summary>
        /// Sets the Application User Model ID for the whole process; within this class it is called
        /// only by SetAppUserModelID.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        /// <summary>
        /// The override under CommonApplicationData is tried before the installer's file; if
        /// neither exists this throws, and a missing root or ServerUrl attribute throws
        /// NullReferenceException.
        /// </summary>
        public static ServerConfiguration GetServerConfiguration(string applicationName)
        {
            // For applicationName "Scan" this resolves to Selbevio\Scan Machine-wide
            // Installer\ServerConfiguration.xml under the x86 Program Files folder.
            string ServerConfigurationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Selbevio\" + applicationName + " Machine-wide Installer" + @"\ServerConfiguration.xml");

            string OverrideConfigurationPath = GetOverrideServerConfigurationPath();

            string file;
            if (File.Exists(OverrideConfigurationPath))
            {
                file = OverrideConfigurationPath;
            }
            else if (File.Exists(ServerConfigurationPath))
            {
                file = ServerConfigurationPath;
            }
            else
            {
                throw new Exception("The server configuration file cannot be found in " + ServerConfigurationPath + " or " + OverrideConfigurationPath);
            }

            ServerConfiguration Configuration = new ServerConfiguration();

            XmlDocument Doc = new XmlDocument();
            Doc.Load(file);
            XmlNode Root = Doc.SelectSingleNode("/ServerConfiguration");
            Configuration.ServerUrl = Root.Attributes["ServerUrl"].Value;

            return Configuration;
        }

        /// <summary>
        /// Registers a per-user protocol handler under HKCU\Software\Classes so links with this
        /// scheme launch exeName with the URL as the quoted %1 argument.
        /// </summary>
        public static void AddURIScheme(string uriScheme, string friendlyName, string exeName)
        {
            using (RegistryKey RootKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Classes\\" + uriScheme))
            {
                // The empty name sets the key's default value, and the empty "URL Protocol" value
                // is what marks the key as a protocol handler.
                RootKey.SetValue("", friendlyName);
                RootKey.SetValue("URL Protocol", "");
                using (RegistryKey IconKey = RootKey.CreateSubKey("DefaultIcon"))
                {
                    // The ",1" suffix picks the icon at zero-based index 1 inside exeName.
                    IconKey.SetValue("", exeName + ",1");
                }
                using (RegistryKey Command = RootKey.CreateSubKey("shell\\open\\command"))
                {
                    // Both parts are quoted so an exe path or URL containing spaces reaches the
                    // program as one argument each.
                    Command.SetValue("", "\"" + exeName + "\" \"%1\"");
                }
            }
        }

        public static void RemoveURIScheme(string uriScheme)
        {
            // Throws if the scheme key is absent.
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Classes\\" + uriScheme);
        }

        public static string GetStartMenuPath(ClientApplication application)
        {
            // For ClientApplication.Scan the enum name gives Scan.lnk in the user's
            // Programs\Selbevio folder; a value with no member, such as 99, gives 99.lnk.
            return Path.Combine(GetSelbevioStartMenuProgramGroup(), string.Format ("{0}.lnk", application));
        }

        public static string GetCommonStartMenuPath(ClientApplication application)
        {
            return Path.Combine(GetCommonSelbevioStartMenuProgramGroup(), string.Format("{0}.lnk", application));
        }

        /// <summary>
        /// The ID must match the one given to installed shortcuts so the taskbar groups the running
        /// window with them.
        /// </summary>
        public static void SetAppUserModelID(string squirrelPackageId, string exeName)
        {
            // With package ID "app" and exe "Tool.exe" the resulting ID is com.squirrel.app.Tool,
            // since the extension is dropped.
            SetCurrentProcessExplicitAppUserModelID($"com.squirrel.{squirrelPackageId}.{Path.GetFileNameWithoutExtension(exeName)}");
        }

        /// <summary>
        /// The Run entry points to LocalApplicationData\&lt;uriScheme&gt;\&lt;exeName&gt;, so the
        /// scheme name must equal the install folder name.
        /// </summary>
        public static void AddToRunOnStartup(string uriScheme, string exeName)
        {
            string RegistryEntry = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), uriScheme, exeName);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                // The value name is the scheme itself, which is how RemoveRunOnStartup finds the
                // entry again.
                key.SetValue(uriScheme, RegistryEntry);
            }
        }

        public static void RemoveRunOnStartup(string uriScheme)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            {
                // Passing false makes removal succeed quietly when no entry exists.
                key.DeleteValue(uriScheme, false);
            }
        }

        #region helper methods

        static string GetSelbevioStartMenuProgramGroup()
        {
            string programsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            return Path.Combine(programsFolder, "Selbevio");
        }

        static string GetCommonSelbevioStartMenuProgramGroup()
        {
            string programsFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
            return Path.Combine(programsFolder, "Selbevio");
        }

        static string GetOverrideServerConfigurationPath()
        {
            // The folder here is selbeVio.Net, not the Selbevio folder used under Program Files,
            // so an override file has to be placed in this folder to be found.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"selbeVio.Net\ServerConfiguration.xml");
        }
        #endregion
    }
}
