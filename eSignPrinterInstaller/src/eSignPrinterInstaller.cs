using System;
using System.IO;
using System.Collections;
using System.Configuration.Install;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using selbeVio.Common.ClientTools;
using selbeVio.Common.VirtualPrinterFramework;
using System.Data;


namespace eSignPrinterInstaller
{
	[System.ComponentModel.RunInstaller(true)]
	public class eSignPrinterInstaller : System.Configuration.Install.Installer
	{
		#region Attributes

		private System.ComponentModel.Container components = null;

		LogFile mLog;

		string mVersion;

		string mInstallationPath;

		// Version of the virtual printer framework driver that we need to have on the system
		// when this installer runs
		const string mPrinterDriverVersion = "5.0.12.8";

		const string PrinterName = "selbeVio.eSign";

		// just your basic log.
		#endregion
		#region dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			AfterInstall += new InstallEventHandler(eSignInstaller_AfterInstall);
			BeforeInstall += new InstallEventHandler(eSignInstaller_BeforeInstall);
		}
		#endregion 

		public eSignPrinterInstaller()
		{
			// From Windows.Forms.Designer
			// This call is required by the Designer
			InitializeComponent();

			// The version logged at each entry point is this assembly's version, not the version
			// of the driver.
			mVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		public void eSignInstaller_AfterInstall(object sender, InstallEventArgs e)
		{
			VirtualPrinter virtPrinter = new VirtualPrinter();
			// The launcher path is built before the try block, so it is available to both the add
			// branch and the update branch below.
			string szLauncherPath = Path.Combine(VirtualPrinter.LaunchersPath, "eSign\\selbeVio.eSign.Launcher.exe");
			string printerConfigUtility;
			string printerConfigParameters;

			try
			{
				SetupInstallationPath();
				SetupLogging();

				mLog.Write(LogLevel.LOG_INFORMATION, string.Format("Enter AfterInstall {0}", mVersion));
				mLog.Write(LogLevel.LOG_DEBUG, string.Format("Launcher path: {0}", szLauncherPath));

				// We use the logger from the virtual printer framework
				Log.Logger = mLog;

				// If the printers do not exist, install them
				if (!CheckForPrinter())
				{
					// The Add call takes an array of settings sets; only one printer is configured
					// here.
					DataSet[] Settings = new DataSet[1];

					mLog.Write(LogLevel.LOG_DEBUG, "Removing old selbeVio.eSign printer...");

					// We need to call Delete before we Add a printer to ensure proper configuration of iffSettingsCfg.xml
					virtPrinter.Delete(PrinterName);

					Settings[0] = VirtualPrinter.CreateSettingsDataSet();
					Settings[0].Tables["Setup"].Rows.Add(new object[] { "printer_1", "printername", PrinterName });
					Settings[0].Tables["Setup"].Rows.Add(new object[] { "printer_1", "comment", "selbeVio.eSign Virtual Printer" });
					Settings[0].Tables["Save"].Rows.Add(new object[] { "save", "basefilename", "eSignDocuments" });
					Settings[0].Tables["App"].Rows.Add(new object[] { "application", "enableapp", "1" });
					Settings[0].Tables["App"].Rows.Add(new object[] { "application", "name", szLauncherPath });
					// [%file] is replaced by the printed file, so the launcher receives it as the
					// open argument.
					Settings[0].Tables["App"].Rows.Add(new object[] { "application", "parameters", "?open=[%file]" });
					// A value of 0 means printing does not wait for the launcher to exit.
					Settings[0].Tables["App"].Rows.Add(new object[] { "application", "waitappcompletion", "0" });

					mLog.Write(LogLevel.LOG_DEBUG, "Adding selbeVio.eSign printer...");
					virtPrinter.Add(Settings);
				}
				else // The printer already exists and we need to update its configuration
				{
					mLog.Write(LogLevel.LOG_DEBUG, "Updating launcher path...");
					printerConfigUtility = Path.Combine(VirtualPrinter.selbeVioPrinterPath, "zvprtcfg_win32_x64.exe");
					// The utility is given the printer name and the new launcher path as app.name.
					// The path is quoted in case it contains spaces.
					printerConfigParameters = string.Format("{0} app.name=\"{1}\"", PrinterName, szLauncherPath);

					if (File.Exists(printerConfigUtility))
					{
						mLog.Write(LogLevel.LOG_DEBUG, string.Format("Command arguments are: {0}", printerConfigParameters));

						// A failed config update is only logged. The install itself goes on.
						try
						{
							Process runProc = Process.Start(printerConfigUtility, printerConfigParameters);
							// The wait is capped at 2000 ms. If the utility runs longer, the
							// installer goes on without its result, and "Update complete" is
							// logged either way.
							runProc.WaitForExit(2000);
							runProc.Dispose();

							mLog.Write(LogLevel.LOG_DEBUG, "Update complete");
						}
						catch (Exception procEx)
						{
							mLog.Write(LogLevel.LOG_ERROR, string.Format("Unable to update printer start application path: {0}", procEx));
						}
					}
					else
					{
						mLog.Write(LogLevel.LOG_DEBUG, string.Format("Config utility is missing: {0}", printerConfigUtility));
					}
				}
			}
			catch (Exception ex)
			{
				// mLog is still null if SetupInstallationPath or SetupLogging threw; nothing is logged then.
				mLog?.Write(LogLevel.LOG_ERROR, string.Format("ERROR: An unexpected exception occurred in AfterInstall(): {0}", ex.Message));
				mLog?.Write(LogLevel.LOG_ERROR, ex.StackTrace);

				throw new InstallException(string.Format("Unexpected exception in AfterInstall(): {0}", ex.Message), ex);
			}

			mLog.Write(LogLevel.LOG_INFORMATION, "Exit AfterInstall");
		}

		public void eSignInstaller_BeforeInstall(object sender, InstallEventArgs e)
		{
			try
			{
				SetupInstallationPath();
				SetupLogging();

				mLog.Write(LogLevel.LOG_INFORMATION, string.Format("Enter BeforeInstall {0}", mVersion));

				// We use the logger from the virtual printer framework
				Log.Logger = mLog;

				VirtualPrinter virtualPrinter = new VirtualPrinter();

				mLog.Write(LogLevel.LOG_DEBUG, "Checking the virtual printer framework...");
			
				// See if we need to install the selbeVio Virtual Printer Framework driver or update it
				if (!VirtualPrinter.IsAVersionInstalled || virtualPrinter.NeedsUpgrade(mPrinterDriverVersion))
				{
					mLog.Write(LogLevel.LOG_DEBUG, "selbeVio.VirtualPrinterFramework needs upgrading");

					// On a fresh system nothing is deleted. Printers are removed only when an
					// installed framework is older than mPrinterDriverVersion.
					if (VirtualPrinter.IsAVersionInstalled)
					{
						mLog.Write(LogLevel.LOG_DEBUG, "Removing all selbeVio printers...");
						virtualPrinter.DeleteAll();
					}
				}
			}
			catch (Exception ex)
			{
				// mLog is still null if setup failed before logging was created; nothing is logged then.
				mLog?.Write(LogLevel.LOG_ERROR, string.Format("ERROR: An unexpected exception occurred in BeforeInstall(): {0}", ex.Message));
				mLog?.Write(LogLevel.LOG_ERROR, ex.StackTrace);

				throw new InstallException(string.Format("Unexpected exception in BeforeInstall(): {0}", ex.Message), ex);
			}

			mLog.Write(LogLevel.LOG_INFORMATION, "Exit BeforeInstall");
		}

		public override void Install(IDictionary stateSaver)
		{
			// The base step runs before the installation path check. A missing INSTALLPATH
			// therefore throws only after base.Install has already run.
			base.Install(stateSaver);

			SetupInstallationPath();
			SetupLogging();

			// Install, Uninstall, Commit and Rollback only log entry and exit. The printer work is
			// done in the BeforeInstall and AfterInstall handlers.
			mLog.Write(LogLevel.LOG_INFORMATION, string.Format("Enter Install {0}", mVersion));	
			mLog.Write(LogLevel.LOG_INFORMATION, "Exit Install");
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);

			SetupInstallationPath();
			SetupLogging();

			mLog.Write(LogLevel.LOG_INFORMATION, string.Format("Enter Uninstall {0}", mVersion));
			mLog.Write(LogLevel.LOG_INFORMATION, "Exit Uninstall");
		}

		public override void Commit(IDictionary savedState)
		{
			base.Commit(savedState);

			SetupInstallationPath();
			SetupLogging();

			mLog.Write(LogLevel.LOG_INFORMATION, string.Format("Enter Commit {0}", mVersion));
			mLog.Write(LogLevel.LOG_INFORMATION, "Exit Commit");
		}

		public override void Rollback(IDictionary savedState)
		{
			base.Rollback(savedState);

			SetupInstallationPath();
			SetupLogging();

			mLog.Write(LogLevel.LOG_INFORMATION, string.Format("Enter Rollback {0}", mVersion));
			mLog.Write(LogLevel.LOG_INFORMATION, "Exit Rollback");
		}

		private bool CheckForPrinter()
		{
			bool printerFound = false;

			mLog.Write(LogLevel.LOG_INFORMATION, "Enter CheckForPrinter");

			// A printer counts as present when its name matches PrinterName, ignoring case.
			foreach (string printerName in PrinterSettings.InstalledPrinters)
			{
				if (printerName.Equals(PrinterName, StringComparison.OrdinalIgnoreCase))
				{
					printerFound = true;
					break;
				}
			}

			mLog.Write(LogLevel.LOG_DEBUG, string.Format("Printer found {0}", printerFound));
			mLog.Write(LogLevel.LOG_INFORMATION, "Exit CheckForPrinter");

			return printerFound;
		}

		/// <summary>
		/// This method sets up the folder for the setup exe installation
		/// </summary>
		private void SetupInstallationPath()
		{
			Context.LogMessage("Getting INSTALLPATH parameter...");
			mInstallationPath = Context.Parameters["INSTALLPATH"];
			// A missing parameter and a parameter made only of whitespace are treated the same
			// way. Both throw below.
			mInstallationPath = (mInstallationPath ?? string.Empty).Trim();

			if (string.IsNullOrEmpty(mInstallationPath))
			{
				throw new InstallException("INSTALLPATH parameter is not specified");
			}

			Context.LogMessage("INSTALLPATH: " + mInstallationPath);

			// The working directory is changed for the rest of the installer process, so relative
			// paths resolve against INSTALLPATH.
			Environment.CurrentDirectory = mInstallationPath;
		}

		private void SetupLogging()
		{
			string logfilePath;

			logfilePath = Path.Combine(mInstallationPath, "InstallLogs");

			// Make sure the directory exists!
			Directory.CreateDirectory(logfilePath);

			// Old logs in InstallLogs are pruned each time this runs; 7 is the value passed to
			// FileJanitor.
			FileJanitor.CleanUpFiles(logfilePath, "log", 7, false);
			// Every lifecycle step calls this method, so each step gets a new LogFile object at
			// debug level.
			mLog = new LogFile(logfilePath, LogLevel.LOG_DEBUG, true);
		} // end SetupLogging...
	}
}
