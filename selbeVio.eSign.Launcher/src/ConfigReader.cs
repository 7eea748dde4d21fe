/*
 * Keeps a per-user XML list of applications the launcher can start, and picks one to run. Every
 * read goes through GetLauncherSettingsNode. It loads the file into the caller's XmlDocument, and
 * it deletes and rebuilds the file from an embedded resource when the file can't be parsed or
 * lacks the settings node. That rebuild path calls back into AddStartAppToConfig to register the
 * start menu shortcut. Add and remove edit startApplication elements under the settings node and
 * save the document back to the same path, while GetStartAppFromConfig returns one entry's path
 * and merges its args through AppendStartInfoArgs.
 */
using selbeVio.Common.ClientTools;
using Microsoft.VisualBasic;
using System;
using System.IO;
using System.Web;
using System.Windows.Forms;
using System.Xml;

namespace selbeVio.eSign.Launcher
{
    /// <summary>
    /// Holds only static helpers with no shared fields; their common state is the file at
    /// AppConfigPath.
    /// </summary>
    class ConfigReader
    {
        /// <summary>
        /// Resolved under the current user's local application data folder on each access, so every
        /// method reads and writes the same per-user file.
        /// </summary>
        internal static string AppConfigPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"selbeVio.Net\selbeVio.Launcher\selbeVio.eSign.Launcher.exe.config");

        /// <summary>
        /// Both parameters are in-out and keep the caller's values when no settings node is found,
        /// the list is empty, or the dialog closes without OK. With one entry that entry is used
        /// directly; with two or more, the StartApplication dialog's SelectedApplicationIndex picks
        /// the element. Each element must carry path and args attributes. argumentsToPass must not
        /// be null, because AppendStartInfoArgs calls StartsWith on it.
        /// </summary>
        internal static void GetStartAppFromConfig(ref string applicationToStart, ref string argumentsToPass)
        {
            Log.WriteEntry(LogType.LogDebug, "Enter GetStartAppFromConfig()");
            // Passing a fresh document lets GetLauncherSettingsNode load, repair or rebuild the
            // file; a null list here means no settings node could be obtained.
            XmlNodeList startAppNodes = GetStartApplicationNodeList(GetLauncherSettingsNode(new XmlDocument()));
            if (startAppNodes != null)
            {
                Log.WriteEntry(LogType.LogInfo, $"Found {startAppNodes.Count} application(s) in the configuration file");
                if (startAppNodes.Count == 1)
                {
                    applicationToStart = startAppNodes.Item(0).Attributes["path"].Value;
                    argumentsToPass = AppendStartInfoArgs(argumentsToPass, startAppNodes.Item(0).Attributes["args"].Value);
                }
                else if (startAppNodes.Count > 1)
                {
                    var selectAppDialog = new StartApplication(startAppNodes);
                    if (selectAppDialog.ShowDialog() == DialogResult.OK)
                    {
                        applicationToStart = startAppNodes.Item(selectAppDialog.SelectedApplicationIndex).Attributes["path"].Value;
                        argumentsToPass = AppendStartInfoArgs(argumentsToPass, startAppNodes.Item(selectAppDialog.SelectedApplicationIndex).Attributes["args"].Value);
                    }

                    selectAppDialog.Dispose();
                }
            }

            Log.WriteEntry(LogType.LogInfo, $"Start info file name is {applicationToStart}");
            Log.WriteEntry(LogType.LogInfo, $"Start info arguments are {argumentsToPass}");
            Log.WriteEntry(LogType.LogDebug, "Exit GetStartAppFromConfig()");
        }

        /// <summary>
        /// Registers appPath as a start entry and returns ExitNoError only after a successful save.
        /// An existing entry with the same path, compared case-insensitively, is replaced. An empty
        /// path, a missing settings node or a failed save each give ExitUnableToSaveConfig.
        /// </summary>
        internal static Program.ExitCode AddStartAppToConfig(string appPath, string appArgs, string displayName)
        {
            var retval = Program.ExitCode.None;

            Log.WriteEntry(LogType.LogDebug, "Enter AddStartAppToConfig()");
            Log.WriteEntry(LogType.LogInfo, $"Application path={appPath}, arguments={appArgs}, display name={displayName}");

            if (string.IsNullOrEmpty(appPath))
            {
                Log.WriteEntry(LogType.LogInfo, "Application path is required");
                retval = Program.ExitCode.ExitUnableToSaveConfig;
            }
            else
            {
                var configXmlDocument = new XmlDocument();
                // This loads the file, when there is one, before GetLauncherSettingsNode runs; that
                // method loads it again into the same document, and if the file was recreated the
                // recreated content is what gets used.
                if (System.IO.File.Exists(AppConfigPath))
                {
                    try
                    {
                        configXmlDocument.Load(AppConfigPath);
                    }
                    catch (XmlException)
                    {
                    }
                }
                XmlNode launcherSettingsNode = GetLauncherSettingsNode(configXmlDocument);
                XmlNodeList startAppNodes = GetStartApplicationNodeList(launcherSettingsNode);

                if (startAppNodes != null)
                {
                    // Only the first matching entry is removed, and the break stops iteration
                    // right after the document changed. Re-adding a path therefore moves it to the
                    // end with the new args and name.
                    for (int i = 0, loopTo = startAppNodes.Count - 1; i <= loopTo; i++)
                    {
                        if (startAppNodes.Item(i).Attributes["path"].Value.ToLower() == appPath.ToLower())
                        {
                            launcherSettingsNode.RemoveChild(startAppNodes.Item(i));
                            break;
                        }
                    }
                }

                if (launcherSettingsNode != null)
                {
                    // For example, C:\Apps\Viewer.exe with no display name is stored with the name
                    // Viewer.
                    if (string.IsNullOrEmpty(displayName))
                        displayName = System.IO.Path.GetFileNameWithoutExtension(appPath);

                    XmlElement xmlElement = configXmlDocument.CreateElement("startApplication");
                    xmlElement.SetAttribute("path", appPath);
                    xmlElement.SetAttribute("args", appArgs);
                    xmlElement.SetAttribute("name", displayName);
                    launcherSettingsNode.AppendChild(xmlElement);

                    try
                    {
                        Log.WriteEntry(LogType.LogInfo, "Saving configuration file...");
                        configXmlDocument.Save(AppConfigPath);
                        Log.WriteEntry(LogType.LogInfo, "Save complete");
                        retval = Program.ExitCode.ExitNoError;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteEntry(LogType.LogAlways, $"Exception in GetStartAppFromConfig(): {ex}");
                        retval = Program.ExitCode.ExitUnableToSaveConfig;
                    }
                }
                else
                {
                    retval = Program.ExitCode.ExitUnableToSaveConfig;
                }
            }

            Log.WriteEntry(LogType.LogInfo, $"Exit code is {retval}");
            Log.WriteEntry(LogType.LogDebug, "Exit AddStartAppToConfig()");
            return retval;
        }

        /// <summary>
        /// Removes the entry whose path matches appPath, ignoring case. A missing path still counts
        /// as success, also when the list is empty.
        /// </summary>
        internal static Program.ExitCode RemoveStartAppFromConfig(string appPath)
        {
            var retval = Program.ExitCode.None;

            Log.WriteEntry(LogType.LogDebug, "Enter RemoveStartAppFromConfig()");
            Log.WriteEntry(LogType.LogInfo, $"Application path is {appPath}");
            var configXmlDocument = new XmlDocument();
            // This first pass is what repairs invalid paths or rebuilds the file; its result only
            // decides whether the configuration is usable at all.
            XmlNode launcherSettingsNode = GetLauncherSettingsNode(configXmlDocument);
            XmlNodeList startAppNodes = GetStartApplicationNodeList(launcherSettingsNode);

            if (startAppNodes != null)
            {
                // The document is loaded again from disk so the edit starts from whatever the
                // first pass saved, and the settings node and entries are selected anew from it.
                configXmlDocument = new XmlDocument();
                configXmlDocument.Load(AppConfigPath);
                launcherSettingsNode = configXmlDocument.SelectSingleNode("configuration/applicationSettings/selbeVio.Launcher.Settings");
                startAppNodes = launcherSettingsNode.SelectNodes("startApplication");
                retval = Program.ExitCode.ExitNoError;

                for (int i = 0, loopTo = startAppNodes.Count - 1; i <= loopTo; i++)
                {
                    if (startAppNodes.Item(i).Attributes["path"].Value.ToLower() == appPath.ToLower())
                    {
                        // The file is saved only when an entry was actually removed; a save
                        // failure turns the result into ExitUnableToSaveConfig, and the loop stops
                        // at the first match either way.
                        launcherSettingsNode.RemoveChild(startAppNodes.Item(i));

                        try
                        {
                            Log.WriteEntry(LogType.LogInfo, "Saving configuration file...");
                            configXmlDocument.Save(AppConfigPath);
                            Log.WriteEntry(LogType.LogInfo, "Save complete");
                            retval = Program.ExitCode.ExitNoError;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteEntry(LogType.LogAlways, $"Exception in GetStartAppFromConfig(): {ex}");
                            retval = Program.ExitCode.ExitUnableToSaveConfig;
                        }

                        break;
                    }

                    retval = Program.ExitCode.ExitNoError;
                }
            }
            else
            {
                // Reached when the file could neither be loaded nor rebuilt with a settings node.
                Log.WriteEntry(LogType.LogInfo, "Configuration file not found");
                retval = Program.ExitCode.ExitUnableToSaveConfig;
            }

            Log.WriteEntry(LogType.LogInfo, $"Exit code is {retval}");
            Log.WriteEntry(LogType.LogDebug, "Exit RemoveStartAppFromConfig()");
            return retval;
        }

        /// <summary>
        /// Makes sure the configuration file exists. When it is missing, the method writes the
        /// embedded default text, clears the read-only flag and registers the eSign start menu
        /// shortcut, preferring the per-user one over the common one. An existing file is only
        /// cleared of its read-only flag. Returns false only when an exception escapes the creation
        /// steps.
        /// </summary>
        internal static bool CopyAppConfigFile()
        {
            var retval = true;

            Log.WriteEntry(LogType.LogDebug, "Enter CopyAppConfigFile()");

            if (SharedTools.CreateDirectory(System.IO.Path.GetDirectoryName(AppConfigPath)) == true)
            {
                if (System.IO.File.Exists(AppConfigPath) == false)
                {
                    try
                    {
                        using (var configFile = new StreamWriter(AppConfigPath, false))
                        {
                            Log.WriteEntry(LogType.LogInfo, $"Copying configuration file to {AppConfigPath}");
                            configFile.Write(Properties.Resources.selbeVio_Launcher_exe);
                            configFile.Close();
                        }

                        SharedTools.ClearReadOnlyFlag(AppConfigPath);

                        // AddStartAppToConfig re-enters GetLauncherSettingsNode here. Because the
                        // file now exists with the resource text, that call loads it rather than
                        // deleting it again, as long as the resource holds the settings node.
                        string startMenuPath = ClientEnvironment.GetStartMenuPath(ClientEnvironment.ClientApplication.eSignClient);
                        string commonStartMenuPath = ClientEnvironment.GetCommonStartMenuPath(ClientEnvironment.ClientApplication.eSignClient);

                        if (System.IO.File.Exists(startMenuPath))
                            AddStartAppToConfig(startMenuPath, string.Empty, "selbeVio.eSign");
                        else if (System.IO.File.Exists(commonStartMenuPath))
                            AddStartAppToConfig(commonStartMenuPath, string.Empty, "selbeVio.eSign");
                    }
                    catch (Exception ex)
                    {
                        Log.WriteEntry(LogType.LogAlways, $"Exception creating configuration file at {AppConfigPath}: {ex}");
                        retval = false;
                    }
                }
                else
                {
                    Log.WriteEntry(LogType.LogInfo, "Configuration file already exists");
                    SharedTools.ClearReadOnlyFlag(AppConfigPath);
                }
            }

            Log.WriteEntry(LogType.LogDebug, "Exit CopyAppConfigFile()");
            return retval;
        }

        /// <summary>
        /// A null node gives a null list, which callers treat as no usable configuration; otherwise
        /// the result may be an empty list.
        /// </summary>
        private static XmlNodeList GetStartApplicationNodeList(XmlNode launcherSettingsNode)
        {
            XmlNodeList startAppNodes = null;

            if (launcherSettingsNode != null)
                startAppNodes = launcherSettingsNode.SelectNodes("startApplication");

            return startAppNodes;
        }

        /// <summary>
        /// Loads AppConfigPath into the given document and returns the settings node, so callers
        /// edit and save that same document instance. A parse failure or missing node leads to
        /// deleting the file, recreating it through CopyAppConfigFile and loading it again; null
        /// comes back when recreation fails. When the node is found, each entry whose path is
        /// empty, points to a missing file or equals one fixed common start menu shortcut path is
        /// rewritten to the per-user eSign start menu path and saved at once. Reading the
        /// configuration can therefore change the file.
        /// </summary>
        private static XmlNode GetLauncherSettingsNode(XmlDocument configXmlDocument)
        {
            XmlNode launcherSettingsNode = null;

            if (System.IO.File.Exists(AppConfigPath))
            {
                try
                {
                    // Only XmlException is caught; other load errors, such as access failures,
                    // reach the caller.
                    configXmlDocument.Load(AppConfigPath);
                    launcherSettingsNode = configXmlDocument.SelectSingleNode("configuration/applicationSettings/selbeVio.Launcher.Settings");
                }
                catch (XmlException)
                {
                }
            }

            if (launcherSettingsNode is null)
            {
                // The unreadable file is removed first because CopyAppConfigFile writes only when
                // no file exists.
                if (System.IO.File.Exists(AppConfigPath))
                    FileSystem.Kill(AppConfigPath);

                if (CopyAppConfigFile())
                {
                    configXmlDocument.Load(AppConfigPath);
                    launcherSettingsNode = configXmlDocument.SelectSingleNode("configuration/applicationSettings/selbeVio.Launcher.Settings");
                }
            }
            else
            {
                XmlNodeList startAppNodes = GetStartApplicationNodeList(launcherSettingsNode);

                if (!(startAppNodes is null))
                {
                    string invalidPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), @"Programs\Ixveren Business Systems\selbeVio.Net\selbeVio.eSign Client.lnk");

                    foreach (XmlNode node in startAppNodes)
                    {
                        string appPath = node.Attributes["path"].Value;

                        // The comparison with the fixed shortcut path ignores case, so differently
                        // cased spellings of it are replaced as well.
                        if (string.IsNullOrEmpty(appPath) || System.IO.File.Exists(appPath) == false || appPath.Equals(invalidPath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Log.WriteEntry(LogType.LogInfo, "Updating invalid eSign start menu path...");
                            node.Attributes["path"].Value = ClientEnvironment.GetStartMenuPath(ClientEnvironment.ClientApplication.eSignClient);

                            // The document is saved once per rewritten entry. A failed save is
                            // only logged, and the in-memory change is still returned to the
                            // caller.
                            try
                            {
                                Log.WriteEntry(LogType.LogInfo, "Saving configuration file...");
                                configXmlDocument.Save(AppConfigPath);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteEntry(LogType.LogAlways, "Exception saving configuration file: " + ex.Message);
                            }
                        }
                    }
                }
            }

            return launcherSettingsNode;
        }

        /// <summary>
        /// Makes the argument string start with a question mark, then appends the configured args
        /// as a single URL-encoded token after an ampersand. For example, "?Open=a.pdf" with
        /// "&amp;x=1" gives "?Open=a.pdf&amp;x%3d1": leading ampersands are trimmed and the equals
        /// sign is encoded. An empty append value returns just the prefixed string, and arguments
        /// must not be null.
        /// </summary>
        internal static string AppendStartInfoArgs(string arguments, string appendArguments)
        {
            if (!arguments.StartsWith("?"))
                arguments = arguments.Insert(0, "?");

            if (string.IsNullOrEmpty(appendArguments))
                return arguments;

            if (!arguments.EndsWith("&"))
                arguments = arguments + "&";

            return arguments + HttpUtility.UrlEncode(appendArguments.TrimStart('&'));
        }
    }
}
