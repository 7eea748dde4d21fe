using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using selbeVio.Common.ClientTools;
using selbeVio.Common.VirtualPrinterFramework;
using Vp = selbeVio.Common.VirtualPrinterFramework;
using Microsoft.VisualBasic.ApplicationServices;

namespace eReceiptPrinterInstaller
{
    [RunInstaller(true)]
    public class eReceiptPrinterInstaller : Installer
    {
        #region boilerplate

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }


        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.BeforeInstall += new System.Configuration.Install.InstallEventHandler(this.eReceiptPrinterInstaller_BeforeInstall);
            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.eReceiptPrinterInstaller_AfterInstall);
        }
        #endregion

        #endregion

        #region Class Level Fields

        string mInstallationPath;       // installation path of the service, from the 'INSTALLPATH' parameter
        LogFile mLog;                   // logging file
        string mVersion;                // version of this service
        private const string mPrinterDriverVersion = "5.0.12.8";
        private const string mPrinterName = "iDentifi.eReceipt";

        #endregion

        /// <summary>
        /// The Constructor
        /// </summary>
        public eReceiptPrinterInstaller()
        {
            InitializeComponent();

            // Figure out our version number - Note that the environment requires an instance of this assembly running
            // in order to access the configuration information.
            mVersion = string.Format("{0}.{1}.{2}.{3}",
                new ConsoleApplicationBase().Info.Version.Major,
                new ConsoleApplicationBase().Info.Version.Minor ,
                new ConsoleApplicationBase().Info.Version.Build ,
                new ConsoleApplicationBase().Info.Version.Revision );
        }

        public void eReceiptPrinterInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
            try
            {
                // Make sure that the installation path is available and that the logging stuff is set up
                SetupInstallationPath();
                SetupLogging();

                mLog.Write(LogFile.Priority.Information, string.Format("Enter BeforeInstall {0}", this.mVersion));

                // The framework logger is set before the VirtualPrinter is created here, but after
                // it in AfterInstall; any logging from the constructor therefore only reaches this
                // log in BeforeInstall.
                Vp.Log.Logger = mLog;
                Vp.VirtualPrinter printer = new Vp.VirtualPrinter();

                mLog.Write(LogFile.Priority.Alert, $"Checking the virtual printer framework...");

                // The framework is upgraded when it is absent or older than mPrinterDriverVersion;
                // existing printers are deleted first because they are recreated in AfterInstall,
                // and nothing is deleted when no version is installed.
                if ((!Vp.VirtualPrinter.IsAVersionInstalled) || (printer.NeedsUpgrade(mPrinterDriverVersion)))
                {
                    mLog.Write(LogFile.Priority.Alert, $"iDentifi.VirtualPrinterFramework needs upgrading");

                    // remove all existing printers
                    if (Vp.VirtualPrinter.IsAVersionInstalled)
                    {
                        mLog.Write(LogFile.Priority.Alert, $"Removing all iDentifi printers...");
                        printer.DeleteAll();
                    }
                }
            }
            catch (Exception ex)
            {
                // If SetupInstallationPath throws, mLog is still null and nothing is logged.
                mLog?.Write(LogFile.Priority.Emergency, string.Format("ERROR: An unexpected exception occurred in BeforeInstall(): {0}", ex.Message));
                mLog?.Write(LogFile.Priority.Emergency, ex.StackTrace);
                throw new InstallException(string.Format("Unexpected exception in BeforeInstall(): {0}", ex.Message), ex);
            }
            mLog.Write(LogFile.Priority.Information, "Exit BeforeInstall");
        }

        public void eReceiptPrinterInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            try
            {
                // Make sure that the installation path is available and that the logging stuff is set up
                SetupInstallationPath();
                SetupLogging();

                mLog.Write(LogFile.Priority.Information, string.Format("Enter AfterInstall {0}", this.mVersion));

                Vp.VirtualPrinter printer = new Vp.VirtualPrinter();
                Vp.Log.Logger = mLog;

                // When IsZanPrinter already reports the printer, the existing one and its settings
                // are left untouched; otherwise any stale printer of this name is deleted before a
                // fresh one is added, so a second install does not add a duplicate.
                if (!printer.IsZanPrinter(mPrinterName))
                {
                    mLog.Write(LogFile.Priority.Alert, "Removing old iDentifi.eReceipt printer...");
                    printer.Delete(mPrinterName);
                    // Add takes an array of settings data sets, one per printer; here it holds
                    // only the single eReceipt printer, keyed "printer_1".
                    DataSet[] settings = new DataSet[1];
                    settings[0] = Vp.VirtualPrinter.CreateSettingsDataSet();
                    settings[0].Tables["Setup"].Rows.Add(new object[] { "printer_1", "printername", mPrinterName });
                    settings[0].Tables["Setup"].Rows.Add(new object[] { "printer_1", "comment", "iDentifi.eReceipt Virtual Printer" });
                    settings[0].Tables["General"].Rows.Add(new object[] { "general", "sentinel", "0" });
                    settings[0].Tables["Save"].Rows.Add(new object[] { "save", "basefilename", "[%FileNumber]" });
                    // Output is written as text under the local app data folder of whoever prints;
                    // the folder and base file name are placeholders expanded when the printer
                    // saves a job, not by this installer.
                    settings[0].Tables["Save"].Rows.Add(new object[] { "save", "folder", "[%LOCALAPPDATA]\\iDentifi.Net\\iDentifi.eReceipt\\Temp" });
                    settings[0].Tables["Text"].Rows.Add(new object[] { "text", "enabletextout", "1" });
                    // Text output is enabled and the image is suppressed, so each printed receipt
                    // yields text only.
                    settings[0].Tables["Text"].Rows.Add(new object[] { "text", "suppressimage", "1" });

                    // Create a new printer with the settings create above
                    mLog.Write(LogFile.Priority.Alert, "Adding iDentifi.eReceipt printer...");
                    printer.Add(settings);
                }
            }
            catch (Exception ex)
            {
                mLog?.Write(LogFile.Priority.Emergency, string.Format("Exception during printer install: {0}", ex));
                // Throwing InstallException makes the install fail and roll back; the caught
                // exception goes with it as the cause.
                throw new InstallException(string.Format("Unexpected exception in AfterInstall(): {0}", ex.Message), ex);
            }
            mLog.Write(LogFile.Priority.Information, "Exit RunInstall()");
        }  // end AfterInstall()

        // A function for when someone actually installs the service manually rather than through the installer
        // Never run the first time it is installed, as a Context must already be defined.
        public override void Install(IDictionary stateSaver)
        {
            // The base call runs first, so the BeforeInstall and AfterInstall handlers have
            // already run by the time this method logs.
            base.Install(stateSaver);
            SetupInstallationPath();
            SetupLogging();
            mLog.Write(LogFile.Priority.Information, string.Format("Enter Install {0}", this.mVersion));

            mLog.Write(LogFile.Priority.Information, "Exit Install");
        }

        /// <summary>
        /// Method called by the installation setup when a user uninstalls our service
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            // Make sure that the installation path is available and that the logging stuff is set up
            SetupInstallationPath();
            SetupLogging();

            // Failures during uninstall are logged and swallowed so that a missing or broken
            // printer never blocks removal of the product.
            try
            {
                mLog.Write(LogFile.Priority.Information, "Performing the uninstallation.");

                // Remove our printer
                RunUninstall();
            }
            catch (Exception ex)
            {
                mLog.Write(LogFile.Priority.Emergency, string.Format("ERROR: An unexpected exception occurred during the uninstallation(): {0}", ex.Message));
                mLog.Write(LogFile.Priority.Emergency, ex.StackTrace);
            }

        } // end Uninstall()

		// A function for when someone actually commits the service manually rather than through the installer
		// Never run the first time it is installed, as a Context must already be defined.
		public override void Commit(IDictionary savedState)
		{
			base.Commit(savedState);
			SetupInstallationPath();
			SetupLogging();
			mLog.Write(LogFile.Priority.Information, string.Format("Enter Commit {0}", this.mVersion));

			mLog.Write(LogFile.Priority.Information, "Exit Commit");
		}

		// A function for when someone actually rolls back the service manually rather than through the installer
		// Never run the first time it is installed, as a Context must already be defined.
		public override void Rollback(IDictionary savedState)
		{
			base.Rollback(savedState);
			SetupInstallationPath();
			SetupLogging();
			mLog.Write(LogFile.Priority.Information, string.Format("Enter Rollback {0}", this.mVersion));

			mLog.Write(LogFile.Priority.Information, "Exit Rollback");
		}

		/// <summary>
		/// Retrieves the installation path from the Installer class Context.
		/// </summary>
		private void SetupInstallationPath()
		{
			Context.LogMessage("Getting INSTALLPATH parameter...");
			mInstallationPath = Context.Parameters["INSTALLPATH"];
			mInstallationPath = mInstallationPath?.Trim();
			if (string.IsNullOrEmpty(mInstallationPath))
			{
				// Every entry point calls this first, so a missing or blank INSTALLPATH stops each
				// step before anything is logged or changed.
				throw new Exception("INSTALLPATH parameter is not specified");
			}
			Context.LogMessage(string.Format("INSTALLPATH: {0}", this.mInstallationPath));
			// Later relative paths resolve against the install folder because the working
			// directory is changed here.
			Environment.CurrentDirectory = mInstallationPath;
		}

		/// <summary>
		/// Sets up the logging to be done by this executable.  This is done because it is invoked as an Installer
		/// executable, so has no access to the Main logging module.
		/// </summary>
		private void SetupLogging()
		{
			string logFolder = Path.Combine(mInstallationPath, "Logs");
			Directory.CreateDirectory(logFolder);

			// Clean up older log files
			selbeVio.Common.ClientTools.FileJanitor.CleanUpFiles(logFolder, "log", 7, false);

			// Entries below Alert priority are filtered by this threshold, so the Information
			// enter/exit lines may not appear in the file.
			mLog = new LogFile(logFolder, (int)LogFile.Priority.Alert, true);
		}

		/// <summary>
		/// Removes the virtual printer.
		/// </summary>
		private void RunUninstall()
        {
            mLog.Write(LogFile.Priority.Information, "Enter RunUninstall()");

            mLog.Write(LogFile.Priority.Alert, "Removing old iDentifi.eReceipt printer...");
            Vp.VirtualPrinter printer = new Vp.VirtualPrinter();
            // Delete is called without checking that the printer exists, so the outcome for a
            // printer that was never added depends on the framework.
            printer.Delete(mPrinterName);
            mLog.Write(LogFile.Priority.Alert, "Printer removed");

            mLog.Write(LogFile.Priority.Information, "Exit RunUninstall()");
        }
	} // end Class eReceiptPrinterInstaller
} // end Namespace eReceiptPrinterInstaller
