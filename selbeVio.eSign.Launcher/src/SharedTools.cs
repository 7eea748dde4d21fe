using System;
using System.IO;
using System.Text.RegularExpressions;

namespace selbeVio.eSign.Launcher
{
    /// <summary>
    /// Static helpers for paths and files used by the launcher.
    /// </summary>
    class SharedTools
    {
        #region Methods
        /// <summary>
        /// Used for converting % environment variable wildcards to their valid values
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static string ConvertWildcard(string value)
        {
            string envVar = string.Empty;
            string envName = string.Empty;
            string returnValue = value;
            // Matches a percent sign, at least two name characters and one or more closing percent
            // signs, so a one-letter name such as %A% is left as is.
            Regex wildcardPattern = new Regex(@"\%[^\%]\w+\%+", RegexOptions.Singleline);
            Log.WriteEntry(LogType.LogDebug, "Enter ConvertWildcard()");
            Log.WriteEntry(LogType.LogInfo, "Input value is " + value);

            // A null or empty input is returned unchanged.
            if (!string.IsNullOrEmpty(value))
            {
                //Repeat until no matches for pattern %%
                for (Match match = wildcardPattern.Match(returnValue); match.Success; match = match.NextMatch())
                {
                    envVar = match.Groups[0].Value;
                    // For "%temp%\print" this gives "TEMP"; any extra trailing percent signs are
                    // part of the replaced text.
                    envName = envVar.Replace("%", "").ToUpper();
                    // Every occurrence is replaced at once. An unset variable yields null, which
                    // removes the placeholder from the result.
                    returnValue = returnValue.Replace(envVar, Environment.GetEnvironmentVariable(envName));
                }
            }
            Log.WriteEntry(LogType.LogInfo, string.Format("Converted value is {0}", returnValue));
            Log.WriteEntry(LogType.LogDebug, "Exit ConvertWildcard()");
            return returnValue;
        }

        /// <summary>
        /// Used to generate a unique file name when an existing file exists with the same name
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="fileName"></param>
        /// <returns>The unique file name generated</returns>
        internal static string CreateUniqueFileName(string folderPath, string fileName)
        {
            string uniqueName = string.Empty;
            int count = 1;
            Log.WriteEntry(LogType.LogDebug, "Enter CreateUniqueFileName()");
            // assign folderPath to uniqueName plus filename
            uniqueName = Path.Combine(folderPath, fileName);
            // Suffixes start at 1 and always go on the original base name: if "doc.pdf" and
            // "doc_1.pdf" exist, the result is "doc_2.pdf".
            while (File.Exists(uniqueName))
            {
                uniqueName = Path.Combine(folderPath, Path.GetFileNameWithoutExtension(fileName) + "_" + count.ToString() + Path.GetExtension(fileName));
                count += 1;
            }
            Log.WriteEntry(LogType.LogInfo, string.Format("File name is {0}", uniqueName));
            Log.WriteEntry(LogType.LogDebug, "Exit CreateUniqueFileName()");
            return uniqueName;
        }

        /// <summary>
        /// Creates a folder in the provided path
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns>Does the directory exist</returns>
        internal static bool CreateDirectory(string dirPath)
        {
            Log.WriteEntry(LogType.LogDebug, "Enter CreateDirectory()");
            Log.WriteEntry(LogType.LogInfo, string.Format("Direcotry path is {0}", dirPath));

            if (!Directory.Exists(dirPath))
            {
                try
                {
                    Log.WriteEntry(LogType.LogInfo, "Creating directory...");
                    Directory.CreateDirectory(dirPath);
                    Log.WriteEntry(LogType.LogInfo, "Directory created");
                }
                catch (Exception)
                {
                    Log.WriteEntry(LogType.LogAlways, "Exception in CreateDirectory() " + dirPath);
                }
            }
            else
            {
                Log.WriteEntry(LogType.LogInfo, "Directory exists");
            }
            Log.WriteEntry(LogType.LogDebug, "Exit CreateDirectory()");
            // Creation errors are only logged, so callers learn of a failure through this check
            // returning false.
            return Directory.Exists(dirPath);
        }

        /// <summary>
        /// Clear the read-only flag if, it's set. Mainly used on existing files in the temp folder so they can be deleted.
        /// </summary>
        /// <param name="fileName"></param>
        internal static void ClearReadOnlyFlag(string fileName)
        {
            // If the file name exists try clearing the readonly flag that the printer sets.
            if (File.Exists(fileName))
            {
                FileInfo fileAttributes = new FileInfo(fileName);
                // Only the read-only bit is cleared; other attributes are kept.
                fileAttributes.Attributes = fileAttributes.Attributes & ~FileAttributes.ReadOnly;
            }
        }

        /// <summary>
        /// Rename a file to add an underscore and sequential number to make the name unique.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>The new file name or blank if the operation failed</returns>
        internal static string RenameFile(string filePath)
        {
            // Stays empty when the file is missing or the rename fails.
            string newName = string.Empty;
            Log.WriteEntry(LogType.LogDebug, "Enter RenameFile()");
            // Make sure the input file exists before attempting to retrieve the info that we need.
            if (File.Exists(filePath))
            {
                // Create a unique file name in the same folder by appending a sequential number.
                newName = CreateUniqueFileName(Path.GetDirectoryName(filePath), Path.GetFileName(filePath));
                // Copy the file to the new name
                File.Copy(filePath, newName);
                // Delete the original file.
                try
                {
                    File.Delete(filePath);
                    Log.WriteEntry(LogType.LogInfo, "New file name is " + newName);
                }
                catch(Exception ex)
                {
                    // Copy then delete: if the original can't be deleted, the copy is removed so
                    // the file does not exist under two names. Errors from the copy itself are not
                    // caught. The copy keeps the original's read-only flag, which is cleared first.
                    ClearReadOnlyFlag(newName);
                    File.Delete(newName);
                    newName = string.Empty;
                    Log.WriteEntry(LogType.LogInfo, "Rename failed: " + ex.Message);
                }
            }
            else
            {
                Log.WriteEntry(LogType.LogInfo, "File not found");
            }
            Log.WriteEntry(LogType.LogDebug, "Exit RenameFile()");
            return newName;
        }

        /// <summary>
        /// Deletes temp files when the application exits
        /// </summary>
        /// <param name="tempPath"></param>
        /// <param name="searchPattern"></param>
        /// SearchPattern is the file type of file to delete
        internal static void CleanupTempFiles(string tempPath, string searchPattern)
        {
            if (Directory.Exists(tempPath))
            {
                string[] filesDelete = Directory.GetFiles(tempPath, searchPattern);
                // The try wraps the whole loop, so the first file that can't be deleted ends the
                // cleanup silently and later files are left.
                try
                {
                    foreach(string file in filesDelete)
                    {
                        File.Delete(file);
                    }
                }
                catch(Exception)
                {
                }
            }
        }
        #endregion
    }
}
