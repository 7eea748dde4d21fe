/*
 * Starts the desktop client as a single-instance application: the constructor sets up logging, the
 * server configuration and the installer's event handlers, and OnStartup then turns the command
 * line into EsignEnvironment's parameter dictionaries and document queue before it sets the QA
 * level, creates the data folders and configures the server connection. A later launch does not
 * start a second client; its command line reaches the running one through OnStartupNextInstance,
 * which either queues the documents or asks the main form to act on them. Unhandled exceptions
 * show an ExceptionForm and then end the process. SetupLogLogger collects the update library's
 * messages in a log file of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using selbeVio.Common.ClientTools;
using selbeVio.Common.Utilities;
using Microsoft.VisualBasic.ApplicationServices;
using Newtonsoft.Json;
using Splat;
using Squirrel;
using static selbeVio.eSign.EsignEnvironment;
using static selbeVio.eSign.MainForm;
using static selbeVio.eSign.ServerTools;
using Microsoft.VisualBasic;

namespace selbeVio.eSign
{
    /// <summary>
    /// IsSingleInstance and the lifecycle overrides below rely on WindowsFormsApplicationBase
    /// calling them in order: OnStartup, OnCreateMainForm, OnShutdown, plus OnStartupNextInstance
    /// for each later launch.
    /// </summary>
    public class Program : WindowsFormsApplicationBase
	{
		// The client's Log, not the application framework's Log property.
		private new class Log : selbeVio.eSign.Log { }

		/// <summary>
		/// Static so that the static update methods can reach it; its ServerUrl is the default
		/// server and also the base of the release feed.
		/// </summary>
		private static ServerConfiguration ServerConfig;

		// Registry info
		private const string SelbevioEsignURIScheme = "SelbevioEsign";
		/// <summary>
		/// The package ID becomes the AppUserModelID of the shortcuts; the application name is used
		/// both to look up the server configuration and to register the URI scheme.
		/// </summary>
		private const string SelbevioEsignSquirrelPackageID = "SelbevioEsign";
		private const string SelbevioEsignApplicationName = "Selbevio eSign";
		private const string EsignEXEName = "selbeVio.eSign.exe";
		
		[STAThread]
		public static void Main(string[] args)
		{
			// Run blocks until the application exits; on a second launch it hands the arguments to
			// the running process instead of starting a new one.
			new Program().Run(args);
		}

		public Program()
		{

			IsSingleInstance = true;
			EnableVisualStyles = true;
			// Subscribed before Run, so exceptions thrown in the Windows Forms message loop reach
			// HandleException from the first form on.
			System.Windows.Forms.Application.ThreadException += Application_ThreadException;
			// Created here, before OnStartup, because ProcessStartupParameters and
			// OnStartupNextInstance enqueue into it.
			EsignEnvironment.DocumentQueue = new Queue<string>();

            ServerConfig = ClientEnvironment.GetServerConfiguration(SelbevioEsignApplicationName);
            Log.Initialize();
			Log.WriteEntry(1, Environment.NewLine);			
			Log.WriteEntryForMetrics(LogMetricType.AppLaunched, 1, "Starting: selbeVio.eSign; version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());

			// Setup the auto updater signal handlers so that we can handle shortcut creation/teardown etc.
			if(Properties.Settings.Default.AutoUpdate)
			{
				try
				{
					Log.WriteEntry(3, "Setting AppUserModelID");
					// A failure here is only logged, so the Squirrel handlers below are still set
					// up.
					ClientEnvironment.SetAppUserModelID(SelbevioEsignSquirrelPackageID, EsignEXEName);
				}
				catch(Exception e)
				{
					Log.WriteException(e, "Error setting AppUserModelID");
				}

				// Squirrel starts the executable with install, update or uninstall arguments;
				// HandleEvents runs the matching handler for these, and for a normal launch it
				// calls none of them.
				SetupSquirrelHandlers();
			}
            else
            {
                Log.WriteEntry(2, "Auto updates are disabled");
            }
        }

		// Define the MainForm
		protected override void OnCreateMainForm()
		{
			// OnStartupNextInstance casts MainForm to Splash, so this must stay a Splash; with the
			// default shutdown style, closing it ends the application.
			MainForm = new Splash();
		}
		
		// Display the splash screen and process command line arguments.
		protected override bool OnStartup(StartupEventArgs eventArgs)
		{

			ClientConnectionScope.ApplicationContext = "selbeVio.eSign";
            var computer = new Microsoft.VisualBasic.Devices.Computer();
            Log.WriteEntry(3, "OS version: " + computer.Info.OSFullName);
            Log.WriteEntry(3, String.Format("Processor is x64: {0}", ProcessorType.Is64BitOperatingSystem()));
            Log.WriteEntry(3, string.Format("Available physical memory: {0}", computer.Info.AvailablePhysicalMemory));
			Log.WriteEntry(3, string.Format("Available virtual memory: {0}", computer.Info.AvailableVirtualMemory));

			// CheckForUpdates is async void: it returns at its first await and the download goes
			// on in the background while startup continues.
			if (Properties.Settings.Default.AutoUpdate)
				CheckForUpdates();

            // Must run first: SetQALevel, ConfigureClientConnection and the disconnected-mode test
            // all read the dictionaries it fills.
            ProcessStartupParameters(eventArgs.CommandLine);
            SetQALevel();
            CreateApplicationDirectories();
			ConfigureClientConnection();

			// Created only after ConfigureClientConnection has set the server URL and credentials.
			EsignEnvironment.ClientConnection = new HttpClientConnection(Log.Logger, false);

			// Only the exact value "1" turns this on; any other value, or an empty one, keeps the
			// normal mode.
			if(QueryStringParams.ContainsKey("disconnectedmode") && QueryStringParams["disconnectedmode"] == "1")
			{
				// The setter recomputes ServerConnectionStatus from the licence status; the next
				// line sets it to disconnected explicitly, whatever the setter chose.
				ClientLicenceStatus = LicenseStatus.ServerUnavailable;
				ServerTools.ServerConnectionStatus = ConnectionMode.DisconnectedFromServer;
				Log.WriteEntry(1, "Running in disconnected mode");
			}

            // The base raises the Startup event and returns false if a handler cancelled it, which
            // stops the application before the main form is created.
            return base.OnStartup(eventArgs);
		}

		protected override void OnShutdown()
		{
			// Persists LastServerUrl, which ConfigureClientConnection set during this run.
			Properties.Settings.Default.Save();
			Log.WriteEntry(1, "selbeVio.eSign exiting");
			Log.Close();
			base.OnShutdown();
		}
		
		private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			HandleException(e.Exception);
			// Ends the process at once after the dialog closes, so OnShutdown and Log.Close do not
			// run; HandleException has already saved the settings.
			Environment.Exit(0);
		}

		protected override bool OnUnhandledException(Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
		{
			HandleException(e.Exception);

			// Closing the application after the dialog, and returning true to mark the exception
			// as handled, gives the same outcome as the thread-exception path.
			e.ExitApplication = true;
			return true;
		}

		private static void HandleException(Exception e)
		{
			// Saved before the dialog opens, so the settings survive even if the process ends
			// while the dialog is shown.
			Properties.Settings.Default.Save();
			Log.WriteEntry(1, "Unhandled exception: " + e.Message + ", Call Stack: " + e.StackTrace);

			var exceptionForm = new ExceptionForm();
			exceptionForm.ErrorRichTextBox.Text = "There was an unexpected error which may be due to a programming bug.";
			exceptionForm.ScopeRichTextBox.Text = "When you click OK, the application will close.";
			exceptionForm.ActionRichTextBox.Text = "Restart selbeVio.eSign, and try repeating your last action. Try alternative methods of performing the same action.";
			exceptionForm.MoreTextBox.Text = ExceptionManager.ExceptionToString(e);
			exceptionForm.ShowDialog();
		}

		// Dispatch command line arguments to already-running selbeVio.eSign instance.
		protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
		{
			// The running window keeps its place; the base then raises StartupNextInstance.
			eventArgs.BringToForeground = false;
			base.OnStartupNextInstance(eventArgs);
			// With MainForm still null, the forwarded command line is not used at all.
			if(MainForm != null)
			{
				ReadOnlyCollection<string> commandLine = new ReadOnlyCollection<string>(eventArgs.CommandLine);
				Splash splashWindow = (Splash)MainForm;
				// BeginInvoke throws when the form has no window handle, so until the main form
				// exists only the documents are queued, for the form to take from DocumentQueue;
				// the startup options of this launch are not applied in that case.
				if (splashWindow.EsignMainForm == null || !splashWindow.EsignMainForm.IsHandleCreated)
					QueueItems(ParameterParser.GetOpenOptions(ParameterParser.ParseStartupArguments(commandLine)));
				else
				{
                    object[] args = { splashWindow, commandLine };
					// The two array items become CheckForAction's arguments, and the call runs
					// later on the form's own thread.
					splashWindow.EsignMainForm.BeginInvoke(new CheckForActionDelegate(splashWindow.EsignMainForm.CheckForAction), args);
				}
			}
		}



		private static EsignEnvironment.LicenseStatus mClientLicenceStatus;
		/// <summary>
		/// Keeps ServerConnectionStatus in step with the licence: connected only when the status
		/// contains Valid, otherwise disconnected.
		/// </summary>
		public static EsignEnvironment.LicenseStatus ClientLicenceStatus
		{
			get => mClientLicenceStatus;
            set
			{
				mClientLicenceStatus = value;
				if(EsignEnvironment.ContainsLicenseStatus(mClientLicenceStatus, EsignEnvironment.LicenseStatus.Valid))
					ServerTools.ServerConnectionStatus = ServerTools.ConnectionMode.ConnectedToServer;
				else
					ServerTools.ServerConnectionStatus = ServerTools.ConnectionMode.DisconnectedFromServer;
			}
		}

        /// <summary>
        /// Clear empties the old dictionary objects before the references are replaced, so any code
        /// still holding them sees them empty; passing the current dictionaries back in would leave
        /// them empty. Open options are added to the queue, not swapped for it.
        /// </summary>
        public static void ResetStartupOptions(Dictionary<string, string> startupOptions, Dictionary<string, int> signerOptions, Dictionary<string, string> attributeOptions, StringCollection openOptions)
        {
			EsignEnvironment.QueryStringParams.Clear();
			EsignEnvironment.SignerQueryStringParams.Clear();
			EsignEnvironment.AttributeQueryStringParams.Clear();

			EsignEnvironment.QueryStringParams = startupOptions;
            EsignEnvironment.SignerQueryStringParams = signerOptions;
            EsignEnvironment.AttributeQueryStringParams = attributeOptions;

			QueueItems(openOptions);
        }

        public static void QueueItems(StringCollection openOptions)
        {
            Log.WriteEntry(2, "Enter QueueItems()");
            foreach (var openItem in openOptions)
            {
                // Queue.Contains compares with ordinal, case-sensitive equality, so "a.pdf" and
                // "A.pdf" are both queued while a second "a.pdf" is skipped.
                if (!DocumentQueue.Contains(openItem))
                {
                        Log.WriteEntry(3, "Adding " + openItem + " to the queue");
                        DocumentQueue.Enqueue(openItem);
                }
                else
                    Log.WriteEntry(3, openItem + " is already in the queue");
            }
            Log.WriteEntry(2, "Exit QueueItems()");
        }

        private void ProcessStartupParameters(ReadOnlyCollection<string> commandLine)
        {
			Log.WriteEntry(2, "Enter InitializeSettings()");
            // Parsed once; the four lookups below each take their own part of the same parsed
            // collection.
            NameValueCollection parameters = ParameterParser.ParseStartupArguments(commandLine);
            QueryStringParams = ParameterParser.GetStartupOptions(parameters);
            SignerQueryStringParams = ParameterParser.GetSignerOptions(parameters);
            AttributeQueryStringParams = ParameterParser.GetAttributeOptions(parameters);
            QueueItems(ParameterParser.GetOpenOptions(parameters));
            Log.WriteEntry(2, "Exit InitializeSettings()");
        }

        private void ConfigureClientConnection()
        {
            // Set the server URL to either (a) the configured server URL or (b) overridden by a value passed in on the command line
            if (QueryStringParams.ContainsKey("serverurl") && !string.IsNullOrEmpty(QueryStringParams["serverurl"]))
                ClientConnectionScope.ServerUrl = QueryStringParams["serverurl"];
			else
                ClientConnectionScope.ServerUrl = ServerConfig.ServerUrl;
			Log.WriteEntry(3, "Server Url = " + ClientConnectionScope.ServerUrl);

            // Only set security credentials if passed in via the command line.  This prevents
            // us from over-writing the security credentials as set by the user on the login form.
            if (QueryStringParams.ContainsKey("userid") && !string.IsNullOrEmpty(QueryStringParams["userid"]))
            {
                ClientConnectionScope.UserId = QueryStringParams["userid"];
                Log.WriteEntry(3, "User Name set to = " + ClientConnectionScope.UserId);
            }
            if (QueryStringParams.ContainsKey("password") && !string.IsNullOrEmpty(QueryStringParams["password"]))
            {
                ClientConnectionScope.Password = QueryStringParams["password"];
                Log.WriteEntry(3, "Password was set");
            }

            // Determines whether or not the login dialog should be displayed
            if (QueryStringParams.ContainsKey("nologin"))
            {
                ClientConnectionScope.SupressLoginForm = true;
                Log.WriteEntry(3, "Login form will not be displayed");
            }
            // Test to see if we're connecting to a new server
            EsignEnvironment.ServerUrlChanged = !ClientConnectionScope.ServerUrl.Equals(Properties.Settings.Default.LastServerUrl, StringComparison.InvariantCultureIgnoreCase);
            Properties.Settings.Default.LastServerUrl = ClientConnectionScope.ServerUrl;
        }

        private void CreateApplicationDirectories()
        {
			// The folder that holds AllDataPath is created, not AllDataPath itself.
			CreateAppDirectory(System.IO.Path.GetDirectoryName(EsignEnvironment.AllDataPath));
            CreateAppDirectory(System.IO.Path.Combine(EsignEnvironment.LocalAppDataPath, "Packages"));
            CreateAppDirectory(ArchiveTools.ArchivePath);
			// Processed must exist because packages are moved into it with Directory.Move, which
			// does not create missing parents.
			CreateAppDirectory(System.IO.Path.Combine(ArchiveTools.ArchivePath, "Processed"));
		}

        private void CreateAppDirectory(string path)
        {
            // CreateDirectory also creates missing parents and is a no-op for an existing folder;
            // the Exists test only skips the call.
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);
        }

		private void SetQALevel()
		{
			string qaLevelString = string.Empty;
            int levelNumber = 0;
			// The attribute value _qalevel is read second, so it wins over qalevel when both are
			// given.
			if (EsignEnvironment.QueryStringParams.ContainsKey("qalevel"))
				qaLevelString = EsignEnvironment.QueryStringParams["qalevel"];
            if(EsignEnvironment.AttributeQueryStringParams.ContainsKey("_qalevel"))
                qaLevelString = EsignEnvironment.AttributeQueryStringParams["_qalevel"];
            // "3" sets QAMode 3; a non-numeric value such as "x" leaves QALevel unchanged. The
            // cast does not check that the number is a defined mode.
            if (!string.IsNullOrEmpty(qaLevelString) && int.TryParse(qaLevelString, out levelNumber))
            {
                EsignEnvironment.QALevel = (EsignEnvironment.QAMode)levelNumber;
                Log.WriteEntry(99, string.Format("QA Level {0}", levelNumber));
            }
		}

		private void SetupSquirrelHandlers()
		{
			// Built from the configured server, not the serverurl override, which is applied only
			// later in OnStartup.
			string deploymentPath = ServerConfig.ServerUrl + "/Clients/Esign/Releases";
			Log.WriteEntry(1, "Setting up install event handlers...");
			using(var logger = new SetupLogLogger() { Level = Splat.LogLevel.Info })
			{
				try
				{
					// Registered with Splat so that Squirrel's messages go to SquirrelSetup.log; a
					// later registration replaces it for later lookups.
					Locator.CurrentMutable.Register(() => logger, typeof(Splat.ILogger));
					// Both using blocks dispose the manager and the logger after HandleEvents
					// returns, and the handlers use mgr synchronously inside it.
					using(var mgr = new UpdateManager(deploymentPath))
					{
						SquirrelAwareApp.HandleEvents(onInitialInstall: (v) => OnInitialInstall(mgr, v), onAppUpdate: (v) => OnAppUpdate(mgr, v), onAppUninstall: (v) => OnAppUninstall(mgr));
					}
				}
				catch(Exception e)
				{
					Log.WriteEntry(1, "Unexpected exception in UpdateManager: " + e);
				}
			}
		}

		private static async void CheckForUpdates()
		{
			string deploymentPath = ServerConfig.ServerUrl + "/Clients/Esign/Releases";
			Log.WriteEntry(1, "Checking for updates at " + deploymentPath + " in the background...");
			using(var logger = new SetupLogLogger() { Level = Splat.LogLevel.Info })
			{
				try
				{
					Locator.CurrentMutable.Register(() => logger, typeof(Splat.ILogger));
					using(var mgr = new UpdateManager(deploymentPath))
					{
						// UpdateApp runs on a thread-pool thread; any exception it throws comes
						// back at this await and is logged below.
						await Task.Run(() => mgr.UpdateApp());
					}
				}
				catch(Exception e)
				{
					Log.WriteEntry(1, "Unexpected exception in UpdateManager: " + e);
				}
			}
		}

		private static void OnInitialInstall(UpdateManager mgr, Version v)
		{
            string currentAssemblyLocation = Assembly.GetExecutingAssembly().Location;

			Log.WriteEntry(2, "OnInitialInstall() called.");
            Log.WriteEntry(2, "Assembly.GetExecutingAssembly().Location = " + currentAssemblyLocation);
            try
			{
                mgr.CreateShortcutForThisExe();
                // Registers the URI scheme to start this executable, so links in that scheme open
                // the client; errors are only logged, so they do not interrupt the install.
                ClientEnvironment.AddURIScheme(SelbevioEsignURIScheme, SelbevioEsignApplicationName, currentAssemblyLocation);
			}
			catch (Exception e)
			{
				Log.WriteEntry(1, string.Format("Exception thrown: {0}", e));
			}
		}

		private static void OnAppUpdate(UpdateManager mgr, Version v)
		{
            string currentAssemblyLocation = Assembly.GetExecutingAssembly().Location;

            Log.WriteEntry(2, string.Format("OnAppUpdate() called, updating to version {0}.{1}.{2}.{3}.", v.Major, v.Minor, v.Build, v.Revision));
            Log.WriteEntry(2, "Assembly.GetExecutingAssembly().Location = " + currentAssemblyLocation);
            try
            {
                mgr.CreateShortcutForThisExe();
				// Removed and added again so that the registration points at the executable
				// location of the version being installed.
				ClientEnvironment.RemoveURIScheme(SelbevioEsignURIScheme);
				ClientEnvironment.AddURIScheme(SelbevioEsignURIScheme, SelbevioEsignApplicationName, currentAssemblyLocation);
			}
			catch (Exception e)
			{
				Log.WriteEntry(1, string.Format("Exception thrown: {0}", e));
			}

		}

		private static void OnAppUninstall(UpdateManager mgr)
		{
			Log.WriteEntry(2, "OnAppUnInstall() called.");
            try
			{
                mgr.RemoveShortcutForThisExe();
				ClientEnvironment.RemoveURIScheme(SelbevioEsignURIScheme);
			}
			catch (Exception e)
			{
				Log.WriteEntry(1, string.Format("Exception thrown: {0}", e));
			}
		}
	}
		
	/// <summary>
	/// Writes to SquirrelSetup.log two folder levels above the entry executable: for
	/// root\app-x.y.z\selbeVio.eSign.exe that is root\SquirrelSetup.log. The file is opened for
	/// appending, shared for read and write with other processes, and AutoFlush writes each line
	/// out at once.
	/// </summary>
	class SetupLogLogger : ILogger, IDisposable
	{
		private StreamWriter InnerWriter;
		private FileStream InnerStream;
		private readonly object Gate = 42;
        public Splat.LogLevel Level { get; set; }

		public SetupLogLogger()
		{
			var processStartFile = System.Reflection.Assembly.GetEntryAssembly().Location;
			var appRoot = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(processStartFile));
			var log = System.IO.Path.Combine(appRoot, "SquirrelSetup.log");
			InnerStream = new FileStream(log, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
			InnerWriter = new StreamWriter(InnerStream, Encoding.UTF8);
			InnerWriter.AutoFlush = true;
		}

		public void Write(string message, Splat.LogLevel logLevel)
		{
			// Splat's levels run Debug, Info, Warn, Error, Fatal, so with Level set to Info the
			// Debug messages are dropped.
			if (logLevel < Level)
			{
				return;
			}

			// The lock keeps lines from different threads from interleaving within the shared
			// writer.
			lock (Gate)
			{
				InnerWriter.WriteLine($"{ DateTime.Now } - { message }");
			}
		}

		/// <summary>
		/// The overloads below fold the type name and the exception into the text, then go through
		/// the same level filter.
		/// </summary>
		public void Write(Exception exception, string message, Splat.LogLevel logLevel) => Write($"{message}: {exception}", logLevel);

		public void Write(string message, Type type, Splat.LogLevel logLevel) => Write($"{type.Name}: {message}", logLevel);

		public void Write(Exception exception, string message, Type type, Splat.LogLevel logLevel) => Write($"{type.Name}: {message}: {exception}", logLevel);

		public void Dispose()
		{
			// Disposing the writer also closes the stream, so the second Dispose has no effect; a
			// Write after Dispose throws ObjectDisposedException.
			lock (Gate)
			{
				InnerWriter.Dispose();
				InnerStream.Dispose();
			}
		}


	}

}
