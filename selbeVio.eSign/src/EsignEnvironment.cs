/*
 * Process-wide static settings: file and folder paths that are recomputed on every read, and
 * shared objects such as the package manager, connection and user that other code assigns and
 * reads. Properties without an initializer stay null or false until set.
 */
using selbeVio.Common.ClientTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace selbeVio.eSign
{
    public class EsignEnvironment
    {

        /// <summary>
        /// Each value is a distinct bit, and Diagnostics is another name for DiagnosticsRequested.
        /// Statuses can therefore be combined with bitwise OR and tested with
        /// ContainsLicenseStatus.
        /// </summary>
        public enum LicenseStatus
        {
            Unknown = 0,
            Invalid = 1,
            Valid = 2,
            ServerUnavailable = 4,
            DiagnosticsRequested = 32,
            Diagnostics = DiagnosticsRequested
        }

        public enum QAMode
        {
            Disabled = -1,
            AttributeLogging = 1,
            SimulateSignatureTablet = 2,
            NullMacAddress = 3
        }

        public static string AllDataPath
        {
            get
            {
                return Path.Combine(LocalAppDataPath, "AllData.xml");
            }
        }

        public static string WebDataPath
        {
            get
            {
                return Path.Combine(LocalAppDataPath, "WebData.json");
            }
        }

        public static string FormsPath
        {
            get
            {
                return Path.Combine(LocalAppDataPath, "Forms");
            }
        }

        public static string CommonAppDataPath
        {
            get
            {
                // Machine-wide data folder shared by all users, unlike the per-user
                // LocalAppDataPath.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "selbeVio.Net\\selbeVio.eSign");
            }
        }

        /// <summary>
        /// Per-user folder that holds AllDataPath, WebDataPath and FormsPath.
        /// </summary>
        public static string LocalAppDataPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "selbeVio.Net\\selbeVio.eSign");
            }
        }

        public static string CommandArgFilePath
        {
            get
            {
                return Path.Combine(Path.GetTempPath(), "selbeVio.Launcher.CommandArgs.txt");
            }
        }

        public static string PackageUploaderInstallPath
        {
            get
            {
                // Resolves from the folder of the executing assembly file, not from the current
                // working directory.
                string curPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(curPath, "Package Uploader");
            }
        }

        public static Dictionary<string, string> QueryStringParams { get; set; }
        public static Dictionary<string, string> AttributeQueryStringParams { get; set; }
        public static Dictionary<string, int> SignerQueryStringParams { get; set; }
        public static Queue<string> DocumentQueue { get; set; }
        /// <summary>
        /// True when every bit of checkAgainst is set in combined. Example: Valid |
        /// DiagnosticsRequested is 34, and 34 &amp; 2 == 2, so Valid is contained, while 34 &amp; 4
        /// == 0 rules out ServerUnavailable. Checking Unknown always returns true because its value
        /// is zero.
        /// </summary>
        public static bool ContainsLicenseStatus(LicenseStatus combined, LicenseStatus checkAgainst)
        {
            return ((combined & checkAgainst) == checkAgainst);
        }

        public static PackageManager PackageManager { get; set; }

        public static PackageUploader.StatusForm TransferStatusForm { get; set; }

        /// <summary>
        /// QA features stay off (-1) unless another mode is assigned.
        /// </summary>
        public static QAMode QALevel { get; set; } = QAMode.Disabled;

        public static HttpClientConnection ClientConnection { get; set; }

        public static bool ServerUrlChanged { set; get; }

        public static UserModel User { set; get; }
    }
}
