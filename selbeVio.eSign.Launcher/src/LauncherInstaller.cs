/*
 * Runs after installation to clean up every local user profile listed under the machine's
 * ProfileList registry key. InitializeComponent hooks the AfterInstall handler, which starts
 * logging and then calls UpgradeConfiguration. For each profile, that method works out the start
 * menu and launcher config paths from the profile root and OS version. It calls
 * DeleteEsignShortcut on two program folders and then UpdateLauncherConfig once. Errors in the
 * config update are logged and swallowed, while registry and file-deletion errors travel up to the
 * handler, which logs and rethrows them.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

namespace selbeVio.eSign.Launcher
{
    /// <summary>
    /// RunInstaller(true) lets the installer tooling discover this class and run it as a custom
    /// action.
    /// </summary>
    [RunInstaller(true)]
    public class LauncherInstaller : Installer
    {
        /// <summary>
        /// Holds the designer component container, which Dispose releases when it is set.
        /// </summary>
        private IContainer components;

        public LauncherInstaller()
        {
            // Subscribes the AfterInstall handler, without which none of the cleanup below runs.
            InitializeComponent();
        }

        private void LauncherInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            try {
                // Logging is initialized before the first WriteEntry call in the installation.
                Log.Initialize();
                Log.WriteEntry(LogType.LogDebug, string.Format("Enter BeforeInstall {0}", Assembly.GetExecutingAssembly().GetName().Version));

                Log.WriteEntry(LogType.LogInfo, "Removing click-once start menu shortcuts...");
                UpgradeConfiguration();
            } catch (Exception exc) {
                Log.WriteEntry(LogType.LogAlways, "ERROR: An unexpected exception occurred in BeforeInstall(): " + exc.Message);
                Log.WriteEntry(LogType.LogAlways, exc.StackTrace);
                // Rethrowing with a bare throw keeps the original stack trace and lets the
                // installer see that the action failed.
                throw;
            }
            Log.WriteEntry(LogType.LogDebug, "Exit BeforeInstall");
        }
        private void UpgradeConfiguration()
        {
            using (RegistryKey profileKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList"))
            {
                // Each subkey of ProfileList is one profile, and its ProfileImagePath value is
                // that profile's root folder.
                foreach (string subKeyName in profileKey.GetSubKeyNames())
                {
                    using (RegistryKey userKey = profileKey.OpenSubKey(subKeyName))
                    {
                        string profilePath = (string)userKey.GetValue("ProfileImagePath");
                        string startMenuDir = string.Empty;
                        string configPath = string.Empty;
                        Log.WriteEntry(LogType.LogInfo, string.Format("For user {0}", Path.GetFileName(profilePath)));
                        // Major version 6 and above uses the AppData layout, and older systems use
                        // the Start Menu and Local Settings folders directly under the profile
                        // root.
                        if (Environment.OSVersion.Version.Major >= 6)
                        {
                            startMenuDir = Path.Combine(profilePath, @"AppData\Roaming\Microsoft\Windows\Start Menu");
                            configPath = Path.Combine(profilePath, @"AppData\Local\iDentifi.Net\iDentifi.Launcher\iDentifi.eSign.Launcher.exe.config");
                        }
                        else
                        {
                            startMenuDir = Path.Combine(profilePath, @"Start Menu");
                            configPath = Path.Combine(profilePath, @"Local Settings\Application Data\iDentifi.Net\iDentifi.Launcher\iDentifi.eSign.Launcher.exe.config");
                        }
                        // Both program folder names are handled, so shortcuts are removed
                        // whichever of the two folders holds them.
                        string identifiPathV3 = Path.Combine(startMenuDir, @"Programs\Ixveren Business Systems\iDentifi.Net");
                        string identifiPathV4 = Path.Combine(startMenuDir, @"Programs\Ixveren Business Systems\iDentifi.Net 4");
                        DeleteEsignShortcut(identifiPathV3);
                        DeleteEsignShortcut(identifiPathV4);
                        // The config update gets this profile's start menu, so the new entry
                        // points into that user's shortcuts.
                        UpdateLauncherConfig(configPath, startMenuDir);
                        userKey.Close();
                    }
                }
                profileKey.Close();
            }
        }
        private void DeleteEsignShortcut(string identifiPath)
        {
            if (Directory.Exists(identifiPath))
            {
                string appRefPath = Path.Combine(identifiPath, "iDentifi.eSign.appref-ms");
                string supportPath = Path.Combine(identifiPath, "iDentifi.eSign online support.url");
                if (File.Exists(appRefPath))
                {
                    Log.WriteEntry(LogType.LogInfo, string.Format("Deleting {0}", appRefPath));
                    File.Delete(appRefPath);
                }
                if (File.Exists(supportPath))
                {
                    Log.WriteEntry(LogType.LogInfo, string.Format("Deleting {0}", supportPath));
                    File.Delete(supportPath);
                }
                // GetFiles counts only files, so a folder holding only subfolders passes this
                // check, and the non-recursive Directory.Delete then throws, which is logged here.
                if (Directory.GetFiles(identifiPath).Count() == 0)
                {
                    try
                    {
                        Directory.Delete(identifiPath);
                    }
                    catch (Exception exc)
                    {
                        Log.WriteEntry(LogType.LogInfo, string.Format("The iDentifi.Net folder can't be removed {0}", exc.Message));
                    }
                }
            }
        }

	    private void UpdateLauncherConfig(string configPath, string startMenuDir)
	    {
		    Log.WriteEntry(LogType.LogDebug, "Enter UpdateLauncherConfig()");

		    try
		    {
			    if (File.Exists(configPath))
			    {
				    //search for startApplication node with name attribute = iDentifi.eSign
				    //  if found, remove it
				    //  add node with name attribute = iDentifi.eSign and path attribute = eSign application

				    XmlDocument doc = new XmlDocument();
				    doc.Load(configPath);

				    // The XPath is relative to the document node, so configuration must be the
				    // root element.
				    XmlNode node = doc.SelectSingleNode("configuration/applicationSettings/iDentifi.Launcher.Settings");
				    if (node != null)
				    {
					    string appName = "iDentifi.eSign";
					    // The shortcut is in the start menu of the profile being processed, not of the
					    // account running the setup.
					    string proxyPath = Path.Combine(startMenuDir, "Programs\\Identifi\\eSign.lnk"); 

					    XmlNodeList app = node.SelectNodes("startApplication");

					    // Names are compared case-insensitively, and only the first match is
					    // removed; the break stops the loop right after the node list is changed.
					    for (int index = 0; index <= app.Count - 1; index++)
					    {
						    if (app.Item(index).Attributes["name"].Value.ToLower() == appName.ToLower())
						    {
							    Log.WriteEntry(LogType.LogInfo, "Removing existing eSign entry from configuration file...");
							    node.RemoveChild(app.Item(index));
							    break;
						    }
					    }

					    Log.WriteEntry(LogType.LogInfo, "Adding new eSign entry to configuration file...");

					    // Appending after the removal leaves exactly one entry with this name when
					    // at most one existed before.
					    XmlElement child = doc.CreateElement("startApplication");
					    child.SetAttribute("path", proxyPath);
					    child.SetAttribute("args", string.Empty);
					    child.SetAttribute("name", appName);
					    node.AppendChild(child);

					    // A failed save is only logged, so the file on disk stays as it was and
					    // the install goes on.
					    try
					    {
						    Log.WriteEntry(LogType.LogInfo, "Saving configuration file...");
						    doc.Save(configPath);
						    Log.WriteEntry(LogType.LogInfo, "Save complete");
					    }
					    catch (Exception exc)
					    {
						    Log.WriteEntry(LogType.LogAlways, string.Format("Launcher configuration file can't be saved: {0}", exc.ToString()));
					    }
				    }
				    else
				    {
					    Log.WriteEntry(LogType.LogInfo, "iDentifi.Launcher.Settings node was not found");
				    }
			    }
			    else
			    {
				    Log.WriteEntry(LogType.LogInfo, "Configuration file was not found");
			    }
		    }
		    catch (Exception exc)
		    {
			    // Load or parse errors for one profile are logged here and not rethrown, so the
			    // loop moves on to the next profile.
			    Log.WriteEntry(LogType.LogAlways, string.Format("Exception in UpdateLauncherConfig(): {0}", exc.ToString()));
		    }
		    Log.WriteEntry(LogType.LogDebug, "Exit UpdateLauncherConfig()");
	    }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call and only when it was set.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.AfterInstall += new InstallEventHandler(this.LauncherInstaller_AfterInstall);
        }

    }

}
