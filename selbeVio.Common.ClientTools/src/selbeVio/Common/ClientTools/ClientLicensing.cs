/*
 * Talks to the server's client endpoints: it registers this client with its machine identity and
 * version, uploads zipped diagnostic logs and fetches the current user. CheckClientLicenseAsync
 * stores the returned client id and diagnostics flag on the instance, and the SSO settings in the
 * static ClientConnectionScope, so code that reads these needs that call first. The identity sent
 * as the MAC address comes from a VDI environment variable, then a terminal-server client name,
 * then the busiest active network adapter. Every log write here goes through a null-conditional
 * call, so an instance built without a LogFile still runs.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using selbeVio.Common.ClientTools.Models;
using selbeVio.Common.Models;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace selbeVio.Common.ClientTools
{
    public class ClientLicensing
    {
        LogFile mLog;

        public ClientLicensing() { }

        public ClientLicensing(LogFile Log)
        {
            mLog = Log;
        }

        public int ClientID { get; private set; }

        public bool DiagnosticsRequest { get; private set; }

        /// <summary>
        /// An applicationId of -99 skips the identity lookup and sends a null macAddress.
        /// autoUpgrade only chooses the reported installation type.
        /// </summary>
        public async Task<ClientLicenseModel> CheckClientLicenseAsync(int applicationId, HttpClient client, bool autoUpgrade)
        {
            Version V = Assembly.GetEntryAssembly().GetName().Version;

            RequestLicenseModel ClientLicense = new RequestLicenseModel
            {
                computerName = Environment.MachineName,
                version = new SelbevioVersion { _Major = V.Major, _Minor = V.Minor, _Build = V.Build, _Revision = V.Revision },
                applicationId = applicationId,
                macAddress = applicationId != -99 ? this.GetMACAddress() : null,
                clientType = autoUpgrade ? ClientInstallationType.AutoUpgrade : ClientInstallationType.ManualInstall
            }; 
            
            if (client == null)
            {
                // A connection is only built here when the caller passes no client. It gets this
                // instance's log, which may be null.
                client = new HttpClientConnection(mLog, false).Client;
            }

            mLog?.Write(3, "Checking Client License for MAC Address " + ClientLicense.macAddress);

            mLog?.Write(3, "Calling CheckClientLicense service method");
            
            ClientLicenseModel Result;
            using (HttpResponseMessage response = await client.PostAsJsonAsync("/api/client/license-client", ClientLicense).ConfigureAwait(false))
            {
                // An error status is only logged. The body is still parsed below as a
                // ClientLicenseModel, so what follows depends on what that parse yields.
                if (!response.IsSuccessStatusCode)
                {
                    string Reason = response.Content.ReadAsStringAsync().Result;
                    mLog?.Write(1, "Error checking client license: Server returned " + Reason);
                }
                Result = await response.Content.ReadAsAsync<ClientLicenseModel>();
            }

            // These are stored before the clientId check, so they are updated even when the
            // exception below is thrown.
            ClientID = Result.clientId;
            DiagnosticsRequest = Result.diagnosticsRequest;
            ClientConnectionScope.SSOSettings = Result.ssoSettings;

            // A clientId of 0 is reported to the caller as the license limit being exceeded.
            if (ClientID == 0) throw new LicensingException("The maximum number of client licenses has been exceeded.");

            return Result;
        }

        public async Task<int> SendDiagnosticsAsync(int applicationID, int clientID, StringCollection diagnosticFiles, HttpClient client)
        {
            mLog?.Write(2, "Enter ClientLicensing.SendDiagnosticsAsync()");

            int BytesSent = 0;
            // Null or empty input returns 0 without creating a zip.
            if (diagnosticFiles == null || diagnosticFiles.Count == 0)
            {
                mLog?.Write(3, "There are 0 diagnostic files");
                return BytesSent;
            }

            var ZipResult = ZipFiles(diagnosticFiles);
            // When no file could be added, nothing is posted and 0 is returned.
            if (ZipResult.Item2 > 0)
            {
                byte[] DiagnosticData = File.ReadAllBytes(ZipResult.Item1);

                var diagnostics = new DiagnosticsModel
                {
                    applicationId = applicationID,
                    clientId = clientID,
                    fileData = DiagnosticData
                };

                using (var response = await client.PostAsJsonAsync("/api/client/store-diagnostics", diagnostics).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // The count is the compressed zip size, not the total size of the original
                        // logs.
                        BytesSent = DiagnosticData.Length;
                    }
                    else
                    {
                        mLog?.Write(1, "Error sending diagnostics: Server returned " + response.ReasonPhrase);
                    }
                }

                DiagnosticData = null;
            }

            mLog?.Write(2, "Exit ClientLicensing.SendDiagnosticsAsync()");
            return BytesSent;
        }

        /// <summary>
        /// Returns the temp zip path and the number of entries written. Missing files, and files
        /// that throw while being read, are logged and skipped. For example, three paths with one
        /// missing give 2.
        /// </summary>
        private Tuple<string, int> ZipFiles(StringCollection logFiles)
        {
            string TempFileName = System.IO.Path.GetTempFileName();

            int filesAdded = 0;
            byte[] buffer = new byte[4096 + 1];
            using (ZipOutputStream output = new ZipOutputStream(File.Create(TempFileName)))
            {
                // 9 is SharpZipLib's highest compression level.
                output.SetLevel(9);

                foreach (var file in logFiles)
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            // FileShare.ReadWrite lets a log be read while another handle still
                            // has it open for writing.
                            using (FileStream input = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                ZipEntry entry = new ZipEntry(Path.GetFileName(file));
                                entry.DateTime = DateTime.Now;
                                entry.Size = input.Length;
                                output.PutNextEntry(entry);
                                // The one buffer is reused for every file.
                                StreamUtils.Copy(input, output, buffer);
                                input.Close();
                                filesAdded++;
                            }
                        }
                        catch (Exception exc)
                        {
                            mLog?.Write(1, $"Exception adding file {file}: {exc}");
                        }
                    }
                    else
                    {
                        mLog?.Write(3, "Diagnostic file was not found " + file);
                    }
                }
                output.Finish();
                output.Close();

                mLog?.Write(3, $"{filesAdded} files were zipped");
            }

            return new Tuple<string, int>(TempFileName, filesAdded);
        }

        /// <summary>
        /// EnsureSuccessStatusCode throws HttpRequestException on an error status, so a failed call
        /// never returns a user.
        /// </summary>
        public async Task<UserModel> GetUserAsync(HttpClient client)
        {
            mLog?.Write(2, "Enter GetUser()");

            UserModel user;
            using (HttpResponseMessage response = await client.GetAsync("/api/system/currentuser").ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                user = await response.Content.ReadAsAsync<UserModel>();
            }

            mLog?.Write(2, "Exit GetUser()");
            return user;
        }

        /// <summary>
        /// The result is an identifier and not always a hardware address. It is the VDI thin-client
        /// name, the terminal-server client name (written "client:domain" when both are known), or
        /// a colon-separated adapter address. It can be null.
        /// </summary>
        public string GetMACAddress()
        {
            // Get System MAC address
            bool getMacAddress = true;
            string macAddress = null;

            // check if we're in a VDI session and get the Machine Name as MACAddress
            var machineName = GetVDIMachineName();
            // A non-empty VDI name wins before the terminal-server check is made.
            if (!string.IsNullOrEmpty(machineName))
            {
                macAddress = machineName;
                getMacAddress = false;
            }
           // if not in VDI, Check to see if this is a Terminal Server Session
           else if (System.Windows.Forms.SystemInformation.TerminalServerSession)
            {
                // Need to get the Client name so that users can use multiple workstations
                WtsApi.WtsSessionInfo clientSessionInfo = WtsApi.GetSessionInfo();

                // The Console Name is the Terminal Server Client
                if (clientSessionInfo.WinStationName != "Console")
                {
                    string clientId = null;
                    if (!string.IsNullOrEmpty(clientSessionInfo.ClientName) && !string.IsNullOrEmpty(clientSessionInfo.DomainName))
                    {
                        clientId = string.Format("{0}:{1}", clientSessionInfo.ClientName, clientSessionInfo.DomainName);
                    }
                    else if (!string.IsNullOrEmpty(clientSessionInfo.ClientName))
                    {
                        clientId = clientSessionInfo.ClientName;
                    }
                    // If the session has no client name, clientId stays null, and since
                    // getMacAddress is now false, the method returns null instead of falling back
                    // to the adapter lookup.
                    macAddress = clientId;
                    getMacAddress = false;
                }
            }

            if (getMacAddress)
            {
                // Get all interfaces
                var interfaces = NetworkInterface.GetAllNetworkInterfaces();

                // Prepare a Dictionary to store interfaces with their corresponding bytes sent, received and their own physical (mac) address
                var stats = new System.Collections.Generic.Dictionary<string, long>();
                if (interfaces != null && interfaces.Length > 0)
                {
                    foreach (NetworkInterface network in interfaces)
                    {
                        if (network.OperationalStatus == OperationalStatus.Up)
                        {
                            // Keyed by physical address, so adapters with the same address
                            // overwrite each other. The value is IPv4 bytes sent plus bytes
                            // received, e.g. 1,000 sent and 4,000 received gives 5,000.
                            stats[network.GetPhysicalAddress().ToString()] = network.GetIPv4Statistics().BytesSent + network.GetIPv4Statistics().BytesReceived;
                        }
                    }
                }

                // Order the Dictionary to take the highest value, and therefore get the active interface
                if (stats.Count > 0)
                {
                    // Aggregate keeps the pair with the larger total. Because > is strict, on a
                    // tie the later pair wins.
                    var UnformattedMac = stats.Aggregate((x, y) => x.Value > y.Value ? x : y).Key;

                    // Format mac address for regular display (from "00005E005301" to "00:00:5E:00:53:01")
                    macAddress = string.Join(":", Enumerable.Range(0, 6).Select(i => UnformattedMac.Substring(i * 2, 2)));
                }
            }

            mLog?.Write(3, $"Machine 'MACAddress':{macAddress}");

            return macAddress;
        }

        /// <summary>
        /// Returns null when the variable is not set. Returns "" if reading it throws, and logs the
        /// exception.
        /// </summary>
        private string GetVDIMachineName()
        {
            // The ViewClient_Machine_Name will have the physical Thin Client name for a VMWare Horizon View Desktop or nothing for a non-VDI desktop
            var vdiMachineName = "";

            try
            {
                 vdiMachineName = System.Environment.GetEnvironmentVariable("ViewClient_Machine_Name");
            }
            catch (Exception ex)
            {
                mLog?.Write(1, ex.ToString());
            }

            return vdiMachineName;


        }

    }

    /// <summary>
    /// Thrown by CheckClientLicenseAsync when the server returns clientId 0.
    /// </summary>
    public class LicensingException : Exception
    {
        public LicensingException(string message) : base(message) { }
    }
}
