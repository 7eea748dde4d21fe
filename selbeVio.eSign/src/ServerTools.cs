/*
 * Acts as a static gateway between the eSign client and its server, using the shared HTTP client
 * from EsignEnvironment.ClientConnection to check the license, fetch form-set groups, form sets,
 * form definitions, web data and packages, and save packages. Most reads fall back to locally
 * saved copies when the client is disconnected, the request fails or it throws, while form
 * downloads, package saves and package lookups throw instead. Connection state lives in one static
 * property whose setter raises ConnectionMode_Changed only when the value actually changes.
 * CheckLicenseAsync is the only method here that sets that state, and the others test only for
 * DisconnectedFromServer, so Unknown still lets server calls go ahead. Web data is kept in memory
 * and reloaded from its file whenever the file's write time is newer than the last load or
 * assignment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Security.Authentication;
using System.Net;
using System.Net.Http;
using selbeVio.Common.ClientTools;
using System.IO;
using System.Diagnostics;
using selbeVio.Common.Models.Constants;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Web;
using selbeVio.Common.FormLibrary.Models;
using selbeVio.Common.Models;
using selbeVio.Common.Utilities;
using System.Net.Http.Headers;
using selbeVio.eSign.Properties;
using System.IO.Compression;

namespace selbeVio.eSign
{
    public class ServerTools
    {
        /// <summary>
        /// Unknown is the zero value, so it is the state before anything assigns
        /// ServerConnectionStatus; every guard below compares only against DisconnectedFromServer,
        /// so Unknown behaves like ConnectedToServer.
        /// </summary>
        public enum ConnectionMode
        {
            Unknown = 0,
            ConnectedToServer = 1,
            DisconnectedFromServer = 2,
        }

        public delegate void ConnectionMode_ChangedEventHandler(ConnectionMode currentMode);
        /// <summary>
        /// The custom add and remove accessors route subscriptions into this private static
        /// delegate so the ServerConnectionStatus setter can invoke it directly; being static,
        /// handlers stay attached until removed.
        /// </summary>
        private static ConnectionMode_ChangedEventHandler ConnectionMode_ChangedEvent;

        public static event ConnectionMode_ChangedEventHandler ConnectionMode_Changed
        {
            add { ConnectionMode_ChangedEvent += value; }
            remove { ConnectionMode_ChangedEvent -= value; }
        }

        /// <summary>
        /// Backing value for ServerConnectionStatus; writes should go through that property, or
        /// subscribers are not notified.
        /// </summary>
        private static ConnectionMode mConnectionMode { get; set; }

        public static ConnectionMode ServerConnectionStatus
        {
            get
            {
                return mConnectionMode;
            }
            set
            {
                // Comparing first means repeated assignments of the same mode raise the event
                // once: setting ConnectedToServer twice notifies only on the first assignment.
                if (mConnectionMode != value)
                {
                    mConnectionMode = value;
                    // Handlers run synchronously on whichever thread performs the assignment,
                    // which after an await may not be the thread that started the call.
                    ConnectionMode_ChangedEvent?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first read of AllData always loads. If the file is
        /// missing, File.GetLastWriteTime returns a 1601 date instead of throwing, so the load
        /// yields null and no reload happens until the file appears.
        /// </summary>
        private static DateTime dataTimeStamp;
        private static WebDataModel _webData;
        internal static WebDataModel AllData
        {
            get
            {
                // Example: the file was written at 10:00 and the last load was stamped 09:00, so
                // the getter re-reads it; a stamp of 10:05 keeps the in-memory copy.
                if (dataTimeStamp < File.GetLastWriteTime(EsignEnvironment.WebDataPath))
                {
                    _webData = GetCachedWebData();
                    dataTimeStamp = File.GetLastWriteTime(EsignEnvironment.WebDataPath);
                }
                return _webData;
            }
            set
            {
                // Stamping with the current time, which is later than the file write that
                // SaveWebData has just done, stops the getter from immediately re-reading the same
                // data.
                dataTimeStamp = DateTime.Now;
                _webData = value;
            }
        }

        /// <summary>
        /// Maps only Valid to ConnectedToServer; Diagnostics and Unknown both map to
        /// DisconnectedFromServer. The result is returned to the caller, not written to
        /// ServerConnectionStatus, and a LicensingException propagates.
        /// </summary>
        internal static async Task<ConnectionMode> ConnectToServer()
        {
            var licenseStatus = await CheckLicenseAsync();
            if (licenseStatus == EsignEnvironment.LicenseStatus.Valid)
            {
                return ConnectionMode.ConnectedToServer;
            }
            else
            {
                return ConnectionMode.DisconnectedFromServer;
            }
        }

        internal static async Task<EsignEnvironment.LicenseStatus> CheckLicenseAsync()
        {
            try
            {
                Log.WriteEntry(Log.Severity.Information, "Checking for client license");
                // Only QAMode.NullMacAddress selects the clTest check level; every other QA level
                // passes clNone.
                var QaOverride = EsignEnvironment.QALevel == EsignEnvironment.QAMode.NullMacAddress ? anCheckLevel.clTest : anCheckLevel.clNone;
                var Licensing = new ClientLicensing(Log.Logger);
                // Any exception from this call skips the lines below and lands in one of the catch
                // blocks; a normal return is treated as a valid license.
                await Licensing.CheckClientLicenseAsync(QaOverride, EsignEnvironment.ClientConnection.Client, Settings.Default.AutoUpdate);

                // The client ID is stored only when positive; zero or a negative value leaves the
                // previously saved setting untouched. The setting is assigned but not saved here.
                if (Licensing.ClientID > 0)
                {
                    Log.WriteEntry(Log.Severity.Debug, String.Format("Client ID is {0}", Licensing.ClientID));
                    Settings.Default.ClientID = Licensing.ClientID;
                }

                // Raises ConnectionMode_Changed before the method returns if the previous mode was
                // different.
                ServerConnectionStatus = ConnectionMode.ConnectedToServer;
                Log.WriteEntry(Log.Severity.Debug, "Client license is valid");

                Log.WriteEntry(Log.Severity.Debug, String.Format("Diagnostics request is {0}", Licensing.DiagnosticsRequest));
                // A diagnostics request from the server turns the result into Diagnostics instead
                // of Valid, even though the connection state was already set to connected.
                return (Licensing.DiagnosticsRequest) ? EsignEnvironment.LicenseStatus.Diagnostics : EsignEnvironment.LicenseStatus.Valid;
            }
            catch (LicensingException lex)
            {
                Log.WriteException(lex, "Client license is invalid");
                throw;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "An exception occurred contacting the licensing server");
                return EsignEnvironment.LicenseStatus.Unknown;
            }
        }

        /// <summary>
        /// Returns null without any request when disconnected. A non-null user is also stored in
        /// EsignEnvironment.User; a null result leaves the existing user in place.
        /// </summary>
        internal static async Task<UserModel> GetUserAsync()
        {
            UserModel data = null;
            // Once we are connected to the server a user will be looked up
            if (ServerConnectionStatus != ConnectionMode.DisconnectedFromServer)
            {
                var Licensing = new ClientLicensing(Log.Logger);

                try
                {
                    data = await Licensing.GetUserAsync(EsignEnvironment.ClientConnection.Client);
                    if (data != null)
                    {
                        Log.WriteEntry(Log.Severity.Debug, String.Format("User ID is {0}", data.id));
                        EsignEnvironment.User = data;
                    }
                }
                catch (Exception ex)
                {
                    // Unwraps nested AggregateExceptions down to the innermost one, e.g.
                    // Aggregate(Aggregate(HttpRequestException)) becomes the HttpRequestException,
                    // which is then thrown to the caller.
                    while (ex is AggregateException && ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }

                    Log.WriteEntry(Log.Severity.Warn, String.Format("Exception transferring package to the server: {0}", ex));
                    throw ex;
                }
            }
            return data;
        }

        /// <summary>
        /// Kept for the life of the process: once non-null, no further server request is made. If
        /// every source returns null it stays null, so the next call tries again.
        /// </summary>
        private static List<FormSetGroupModel> _formSetGroups = null;
        internal static async Task<List<FormSetGroupModel>> GetFormSetGroups()
        {
            Log.WriteEntry(Log.Severity.Information, "Enter GetFormSetGroups()");
            if (_formSetGroups == null)
            {
                if (ServerConnectionStatus != ConnectionMode.DisconnectedFromServer)
                {
                    var esignClient = EsignEnvironment.ClientConnection.Client;
                    try
                    {

                        using (var response = await esignClient.GetAsync("/api/formset-groups"))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                _formSetGroups = await response.Content.ReadAsAsync<List<FormSetGroupModel>>();
                                // The downloaded list is passed to SyncFormSets and then saved
                                // with SaveFormSetGroups, both before the method returns it.
                                FormSet.SyncFormSets(_formSetGroups);
                                FormSet.SaveFormSetGroups(_formSetGroups);
                            }
                            else
                            {
                                Log.WriteEntry(Log.Severity.Debug, "Service call failed: " + response.ReasonPhrase);
                                _formSetGroups = FormSet.GetCachedFormSetGroups();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteEntry(Log.Severity.Debug, "Service call exception: " + ex.Message);
                        _formSetGroups = FormSet.GetCachedFormSetGroups();
                    }
                }
                else
                {
                    _formSetGroups = FormSet.GetCachedFormSetGroups();
                }
            }
            Log.WriteEntry(Log.Severity.Information, "Exit GetFormSetGroups()");
            return _formSetGroups;
        }

        /// <summary>
        /// Ids of form sets downloaded and saved during this session. A listed id skips the server
        /// and reads the saved copy with a second argument of true; every fallback passes false.
        /// </summary>
        private static List<int> _cachedFormSets = new List<int>();
        internal static async Task<FormSetModel> GetFormSet(int id)
        {
            Log.WriteEntry(Log.Severity.Information, "Enter GetFormSet()");
            Log.WriteEntry(Log.Severity.Debug, string.Format("Getting form set {0}...", id));
            FormSetModel data;

            if (!_cachedFormSets.Contains(id))
            {
                if (ServerConnectionStatus != ConnectionMode.DisconnectedFromServer)
                {
                    var esignClient = EsignEnvironment.ClientConnection.Client;
                    try
                    {

                        using (var response = await esignClient.GetAsync($"/api/formset/{id}"))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                data = await response.Content.ReadAsAsync<FormSetModel>();
                                FormSet.SaveFormSet(data);
                                // The id is recorded only after a successful download and save, so
                                // a failed or offline fetch is tried against the server again on
                                // the next call.
                                _cachedFormSets.Add(id);
                            }
                            else
                            {
                                Log.WriteEntry(Log.Severity.Debug, "Service call failed: " + response.ReasonPhrase);
                                data = FormSet.GetCachedFormSet(id, false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteEntry(Log.Severity.Debug, "Service call exception: " + ex.Message);
                        data = FormSet.GetCachedFormSet(id, false);
                    }
                }
                else
                {
                    data = FormSet.GetCachedFormSet(id, false);
                }
            }
            else
            {
                data = FormSet.GetCachedFormSet(id, true);
            }

            Log.WriteEntry(Log.Severity.Information, "Exit GetFormSet()");
            return data;
        }

        /// <summary>
        /// An empty id list returns an empty list without contacting the server or checking the
        /// connection. Unlike the other reads there is no cached fallback: a non-success status or
        /// being disconnected throws, and exceptions from the POST propagate. A null list throws at
        /// the first Count access.
        /// </summary>
        internal static async Task<List<FormSetFormModel>> GetForms(int formSetId, List<int> ids)
        {
            Log.WriteEntry(Log.Severity.Information, "Enter GetForms()");
            Log.WriteEntry(Log.Severity.Debug, string.Format("Getting definitions for {0} forms.", ids.Count));
            var forms = new List<FormSetFormModel>();

            if (ids.Count > 0)
            {
                if (ServerConnectionStatus != ConnectionMode.DisconnectedFromServer)
                {
                    using (var response = await EsignEnvironment.ClientConnection.Client.PostAsJsonAsync($"/api/formset-forms/{formSetId}", ids))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            forms = await response.Content.ReadAsAsync<List<FormSetFormModel>>();
                        }
                        else
                        {
                            throw new Exception("Error downloading forms: Server returned " + response.ReasonPhrase);
                        }
                    }
                }
                else
                {
                    throw new Exception("Error downloading forms: Client is disconnected from the server");
                }
            }
            Log.WriteEntry(Log.Severity.Information, "Exit GetForms()");
            return forms;
        }

        /// <summary>
        /// Returns the id the server assigns. Only 200 OK counts as success; any other status,
        /// including other 2xx codes, has its body read as a BadRequestResponse.
        /// </summary>
        internal static async Task<long> SavePackage(PackageModel packageModel)
        {
            Log.WriteEntry(Log.Severity.Information, "Enter SavePackage()");

            long packageId = 0;
            if (ServerConnectionStatus != ConnectionMode.DisconnectedFromServer)
            {
                var response = await EsignEnvironment.ClientConnection.Client.PostAsJsonAsync("/api/package/save-package", packageModel);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // ConfigureAwait(false) lets the rest of this error path run off the calling
                    // context, so nothing after it should touch UI objects.
                    var badRequestResponse = await response.Content.ReadAsAsync<BadRequestResponse>().ConfigureAwait(false);
                    if (badRequestResponse.ModelState != null)
                    {
                        // One exception per model-state entry is built: key "Name" with messages
                        // ["Required", "Too long"] becomes "Name: Required. Too long".
                        throw new AggregateException(badRequestResponse.ModelState.Select(
                            kvp => new Exception(string.Format("{0}: {1}", kvp.Key, string.Join(". ", kvp.Value)))));
                    }
                    else
                    {
                        // Without model-state errors, the server's message is wrapped in an
                        // AggregateException.
                        throw new AggregateException(badRequestResponse.Message);
                    }
                }
                else
                {
                    packageId = await response.Content.ReadAsAsync<long>();
                }
            }
            else
            {
                throw new Exception("Error saving package: Client is disconnected from the server");
            }
            Log.WriteEntry(Log.Severity.Information, "Exit SavePackage()");
            return packageId;
        }

        /// <summary>
        /// Fetches an on-hold package by form set and package id. EnsureSuccessStatusCode throws
        /// HttpRequestException on a non-success status, and there is no cached fallback.
        /// </summary>
        internal static async Task<PackageModel> GetPackageAsync(int formSetId, long packageId)
        {
            Log.WriteEntry(Log.Severity.Information, "Enter GetPackageAsync()");
            PackageModel pmodel;
            if (ServerConnectionStatus != ConnectionMode.DisconnectedFromServer)
            {
                var response = await EsignEnvironment.ClientConnection.Client.GetAsync(string.Format("/api/package/get-on-hold/{0}/{1}", formSetId, packageId));
                response.EnsureSuccessStatusCode();

                pmodel = await response.Content.ReadAsAsync<PackageModel>();
            }
            else
            {
                throw new Exception("Error saving package: Client is disconnected from the server");
            }
            Log.WriteEntry(Log.Severity.Information, "Exit GetPackageAsync()");
            return pmodel;
        }

        /// <summary>
        /// On success the data is written to disk and assigned to AllData, and DeleteOldFiles then
        /// runs; the cleanup happens only after a successful download. Every fallback returns
        /// whatever GetCachedWebData gives, which may be null.
        /// </summary>
        internal static async Task<WebDataModel> GetWebData()
        {
            Log.WriteEntry(Log.Severity.Information, "Enter GetWebData()");

            WebDataModel webData;
            if (ServerConnectionStatus != ConnectionMode.DisconnectedFromServer)
            {
                var esignClient = EsignEnvironment.ClientConnection.Client;
                try
                {

                    using (var response = await esignClient.GetAsync($"/api/client/get-alldata-esign"))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            webData = await response.Content.ReadAsAsync<WebDataModel>();
                            SaveWebData(webData);
                            DeleteOldFiles();
                        }
                        else
                        {
                            Log.WriteEntry(Log.Severity.Debug, "Service call failed: " + response.ReasonPhrase);
                            webData = GetCachedWebData();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteEntry(Log.Severity.Debug, "Service call exception: " + ex.Message);
                    webData = GetCachedWebData();
                }
            }
            else
            {
                webData = GetCachedWebData();
            }


            Log.WriteEntry(Log.Severity.Information, "Exit GetWebData()");
            return webData;
        }

        /// <summary>
        /// Works like GetPackageAsync but calls the get-status endpoint; a failed status throws and
        /// a disconnected client throws.
        /// </summary>
        internal static async Task<PackageModel> GetPackageStatusAsync(int formSetId, long packageId)
        {
            Log.WriteEntry(Log.Severity.Information, "Enter GetPackageStatusAsync()");
            PackageModel pmodel;
            if (ServerConnectionStatus != ConnectionMode.DisconnectedFromServer)
            {
                var response = await EsignEnvironment.ClientConnection.Client.GetAsync(string.Format("/api/package/get-status/{0}/{1}", formSetId, packageId));
                response.EnsureSuccessStatusCode();

                pmodel = await response.Content.ReadAsAsync<PackageModel>();
            }
            else
            {
                throw new Exception("Error getting status: Client is disconnected from the server");
            }
            Log.WriteEntry(Log.Severity.Information, "Exit GetPackageStatusAsync()");
            return pmodel;
        }

        /// <summary>
        /// Serialization and the write come first; if either throws, AllData is not assigned, so
        /// the in-memory copy stays as before. Errors are logged and not propagated.
        /// </summary>
        private static void SaveWebData(WebDataModel webData)
        {
            Log.WriteEntryForMetrics(LogMetricType.FileWriteStart, Log.Severity.Information, "Enter SaveWebData()");
            try
            {
                File.WriteAllText(EsignEnvironment.WebDataPath, JsonConvert.SerializeObject(webData));
                AllData = webData;
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Exception saving data in SaveAllData()");
            }
            Log.WriteEntryForMetrics(LogMetricType.FileWriteEnd, Log.Severity.Information, "Exit SaveWebData()");
        }

        /// <summary>
        /// Returns null when ServerUrlChanged is true, when the file does not exist, or when
        /// reading or deserializing it throws. Because the AllData getter calls this, AllData can
        /// also be null.
        /// </summary>
        private static WebDataModel GetCachedWebData()
        {
            Log.WriteEntry(Log.Severity.Information, "Enter GetCachedWebData()");
            WebDataModel resultData = null;
            if (!EsignEnvironment.ServerUrlChanged)
            {
                if (File.Exists(EsignEnvironment.WebDataPath))
                {
                    try
                    {
                        resultData = JsonConvert.DeserializeObject<WebDataModel>(File.ReadAllText(EsignEnvironment.WebDataPath));
                    }
                    catch (Exception ex)
                    {
                        Log.WriteEntry(Log.Severity.Warn, "Exception deserializing data: " + ex.Message);
                    }
                }
                else
                {
                    Log.WriteEntry(Log.Severity.Debug, "Data has not been cached");
                }
            }

            Log.WriteEntry(Log.Severity.Information, "Exit GetCachedWebData()");
            return resultData;
        }

        /// <summary>
        /// Removes Update.txt under LocalAppDataPath and the file at AllDataPath. Each deletion has
        /// its own try block, so a failure on the first does not skip the second, and failures are
        /// only logged at debug level.
        /// </summary>
        private static void DeleteOldFiles()
        {
            Log.WriteEntry(Log.Severity.Information, "Enter DeleteOldFiles()");
            var path = System.IO.Path.Combine(EsignEnvironment.LocalAppDataPath, "Update.txt");
            if (File.Exists(path))
            {
                try
                {
                    Log.WriteEntry(Log.Severity.Debug, "Deleting " + path);
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    Log.WriteEntry(Log.Severity.Debug, "Delete error: " + ex.Message);
                }
            }

            if (File.Exists(EsignEnvironment.AllDataPath))
            {
                try
                {
                    Log.WriteEntry(Log.Severity.Debug, "Deleting " + EsignEnvironment.AllDataPath);
                    File.Delete(EsignEnvironment.AllDataPath);
                }
                catch (Exception ex)
                {
                    Log.WriteEntry(Log.Severity.Debug, "Delete error: " + ex.Message);
                }
            }
           

            Log.WriteEntry(Log.Severity.Information, "Exit DeleteOldFiles()");
        }
    }
}
