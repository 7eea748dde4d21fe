using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using selbeVio.Common.ClientTools;
using selbeVio.eSign;
using Xunit;

namespace selbeVio.Tests.Client
{
    /// <summary>
    /// The client as a user starts it: the server stand-in on a free loopback port with a copy of
    /// its sample data, the client's per-user folders and its server configuration in temp folders,
    /// and the client's Program run on a UI thread of its own.
    /// </summary>
    internal sealed class ClientSession : IDisposable
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string ServerConfigurationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "selbeVio.Net", "ServerConfiguration.xml");
        private readonly string mOldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string mOldServerConfiguration;
        private Process mServer;
        private Thread mProgramThread;

        internal readonly string Root = Path.Combine(Path.GetTempPath(), "client-" + Guid.NewGuid().ToString("N"));
        internal string Data => Path.Combine(Root, "server");
        internal string ServerUrl { get; }
        internal string ServerLog => File.ReadAllText(Path.Combine(Root, "server.log"));

        /// <summary>Waits for the server to have printed the requests that the pattern matches.</summary>
        internal void AssertServerLog(string pattern)
        {
            for (int i = 0; i < 100 && !System.Text.RegularExpressions.Regex.IsMatch(ServerLog, pattern); i++)
                Thread.Sleep(100);
            Assert.True(System.Text.RegularExpressions.Regex.IsMatch(ServerLog, pattern), ServerLog);
        }

        internal ClientSession(bool startServer = true)
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            ServerUrl = $"http://127.0.0.1:{FreePort()}";

            mOldServerConfiguration = File.Exists(ServerConfigurationPath) ? File.ReadAllText(ServerConfigurationPath) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(ServerConfigurationPath));
            File.WriteAllText(ServerConfigurationPath, $"<ServerConfiguration ServerUrl=\"{ServerUrl}/\"/>");

            // The client's state is process-wide: each session starts from a client never run.
            ServerTools.ServerConnectionStatus = ServerTools.ConnectionMode.Unknown;
            ClientConnectionScope.UserId = ClientConnectionScope.Password = null;
            ClientConnectionScope.SSOSettings = null;
            ClientConnectionScope.SupressLoginForm = false;
            EsignEnvironment.QALevel = EsignEnvironment.QAMode.Disabled;
            selbeVio.eSign.PackageUploader.TransferManager.RetryInterval = TimeSpan.FromMinutes(1);
            var cookies = new CookieOperationContextScope(new Uri(ServerUrl), "selbeVio.eSign", null);
            cookies.LoadCookiesFromSharedMemory();
            cookies.SaveCookiesToSharedMemory(new CookieContainer());

            CopyFolder(Path.Combine(Bin, "..", "..", "..", "..", "..", "stubs", "EsignServer", "data"), Data);
            if (startServer)
            {
                var start = new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "EsignServer.exe")}\" {ServerUrl.Split(':').Last()} \"{Data}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                mServer = Process.Start(start);
                var log = new StreamWriter(Path.Combine(Root, "server.log")) { AutoFlush = true };
                mServer.OutputDataReceived += (sender, e) => { lock (log) log.WriteLine(e.Data); };
                mServer.BeginOutputReadLine();
                WaitFor(() => ServerLog.Contains("stand-in on"));
            }
        }

        /// <summary>
        /// The form cache of a client that has run connected to this server: the web data, the
        /// groups, the form set and its forms, in the files the client reads when disconnected; a
        /// test may change the forms' JSON.
        /// </summary>
        internal void PutFormCacheInPlace(Func<string, string> changeForms = null)
        {
            Directory.CreateDirectory(EsignEnvironment.FormsPath);
            File.Copy(Path.Combine(Data, "alldata.json"), EsignEnvironment.WebDataPath);
            File.Copy(Path.Combine(Data, "formset-groups.json"), Path.Combine(EsignEnvironment.FormsPath, "formsetGroups.json"));
            File.Copy(Path.Combine(Data, "formsets", "1.json"), Path.Combine(EsignEnvironment.FormsPath, "formset_1.json"));
            File.WriteAllText(Path.Combine(EsignEnvironment.FormsPath, "formset_1_forms.json"),
                (changeForms ?? (forms => forms))("[" + string.Join(",", Directory.GetFiles(Path.Combine(Data, "forms")).OrderBy(f => f).Select(File.ReadAllText)) + "]"));
            selbeVio.eSign.Properties.Settings.Default.LastServerUrl = ServerUrl;
        }

        /// <summary>A PDF of blank pages under the session's folder, each with the barcode given for it.</summary>
        internal string WritePdf(string name, int pages, Func<int, string> barcode = null)
        {
            string path = Path.Combine(Root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var scans = Enumerable.Range(1, pages).Select(number =>
            {
                var page = Recognition.TestPages.NewPage();
                string value = barcode?.Invoke(number);
                if (value != null)
                    Recognition.TestPages.DrawBarcode(page, ZXing.BarcodeFormat.CODE_128, value, 100, 100, 700, 150);
                return page;
            }).ToList();
            using (var pdf = Recognition.TestPages.Pdf(scans, false))
                File.WriteAllBytes(path, pdf.ToArray());
            return path;
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var folder in Directory.GetDirectories(from))
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }

        /// <summary>Runs the client's Main with the command line, as the entry assembly.</summary>
        internal void Start(string commandLine)
        {
            RunOnUiThread(() => AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(Bin, "selbeVio.eSign.exe"), new[] { commandLine }));
        }

        /// <summary>
        /// Runs the work on a UI thread of its own with a message loop, as the client's own calls run;
        /// the result is what the work returned or threw.
        /// </summary>
        internal Task<T> RunOnUiThread<T>(Func<Task<T>> work)
        {
            var result = new TaskCompletionSource<T>();
            RunOnUiThread(() =>
            {
                var context = new ApplicationContext();
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                SynchronizationContext.Current.Post(async _ =>
                {
                    try { result.SetResult(await work()); }
                    catch (Exception ex) { result.SetException(ex); }
                    context.ExitThread();
                }, null);
                Application.Run(context);
            });
            return result.Task;
        }

        private void RunOnUiThread(Action run)
        {
            mProgramThread = new Thread(() =>
            {
                MonoWinForms.ClaimSynchronizationContext();
                run();
            });
            mProgramThread.SetApartmentState(ApartmentState.STA);
            mProgramThread.IsBackground = true;
            mProgramThread.Start();
        }

        /// <summary>The open window of the type that the condition accepts, once it is shown.</summary>
        internal static T WaitForForm<T>(Func<T, bool> condition = null) where T : Form
        {
            T form = null;
            WaitFor(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.IsHandleCreated && (condition == null || condition(f)))) != null);
            // The messages that show the window (Load, Shown) are handled before the test goes on.
            OnUi(form, () => Application.DoEvents());
            return form;
        }

        /// <summary>The caption of the message box that is open, after pressing its first button.</summary>
        internal static string AnswerMessageBox()
        {
            Form box = WaitForForm<Form>(f => f.GetType().Name == "MessageBoxForm");
            string caption = null;
            OnUi(box, () =>
            {
                caption = box.Text;
                box.Controls.OfType<Button>().First().PerformClick();
            });
            return caption;
        }

        /// <summary>Runs the action on the window's UI thread, as a user's click runs there.</summary>
        internal static void OnUi(Control control, Action action)
        {
            IAsyncResult done = control.BeginInvoke(action);
            Assert.True(done.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "The UI thread did not answer");
            control.EndInvoke(done);
        }

        /// <summary>The client's logs, to tell why a wait failed.</summary>
        private static string ClientLogs()
        {
            string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            return Directory.Exists(data) ? string.Join("", Directory.GetFiles(data, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText)) : "";
        }

        /// <summary>
        /// Waits for the condition; the client's UI thread may change the open forms while the
        /// condition reads them, and then it is read again.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!Holds(condition))
            {
                Assert.True(DateTime.Now < end, "Timed out waiting; open: " + string.Join(", ", OpenForms().Select(f => f.GetType().FullName + ":" + f.Visible)) + "\n" + ClientLogs());
                Thread.Sleep(50);
            }
        }

        /// <summary>The open forms, read again when the UI thread changes the list meanwhile.</summary>
        private static Form[] OpenForms()
        {
            while (true)
            {
                try { return Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { }
            }
        }

        private static bool Holds(Func<bool> condition)
        {
            try { return condition(); }
            catch (InvalidOperationException) { return false; }
        }

        /// <summary>Closes the main window, as the user does, and waits for the client to end.</summary>
        internal void Close()
        {
            MainForm main = WaitForForm<MainForm>();
            OnUi(main, main.Close);
            Assert.True(mProgramThread.Join(TimeSpan.FromSeconds(30)), "The client did not end: " + ClientLogs());
        }

        public void Dispose()
        {
            if (mProgramThread != null && mProgramThread.IsAlive)
            {
                // The dialogs first, then the main window, which ends the client as the user ends it;
                // the splash, which ends the message loop at once, only when there is no main window.
                Form[] forms = OpenForms().Where(f => f.IsHandleCreated).ToArray();
                Form last = forms.OfType<MainForm>().FirstOrDefault() ?? (Form)forms.OfType<Splash>().FirstOrDefault();
                foreach (Form form in forms.Where(f => !(f is MainForm || f is Splash)))
                    form.BeginInvoke((Action)form.Close);
                last?.BeginInvoke((Action)last.Close);
                if (!mProgramThread.Join(TimeSpan.FromSeconds(20)))
                    mProgramThread.Abort();
            }
            if (mServer != null && !mServer.HasExited)
                mServer.Kill();
            if (mOldServerConfiguration == null)
                File.Delete(ServerConfigurationPath);
            else
                File.WriteAllText(ServerConfigurationPath, mOldServerConfiguration);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", mOldDataHome);
            Directory.Delete(Root, true);
        }
    }
}
