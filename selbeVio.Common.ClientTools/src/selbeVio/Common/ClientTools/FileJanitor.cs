/*
 * Deletes files of one extension whose newest timestamp is older than a retention period,
 * optionally through subdirectories, and moves the current user's files out of a per-user folder
 * into a target folder. CleanUpFiles cleans the given directory through CleanDirectory, then
 * recurses into each subdirectory; MoveLogFiles works on its own.
 */
using System;
using System.IO;

namespace selbeVio.Common.ClientTools
{
    public class FileJanitor
    {
        private const int DefaultDaysToKeepFiles = 120;

        /// <summary>
        /// Missing directories are skipped, and a parent is cleaned before its children.
        /// </summary>
        public static void CleanUpFiles(string aDirectoryName, string aFileExtention, int daysToKeep = DefaultDaysToKeepFiles, bool recursive = false)
        {
            CleanDirectory(aDirectoryName, aFileExtention, daysToKeep);

            if (recursive)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(aDirectoryName);

                if (directoryInfo.Exists)
                {
                    foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories())
                    {
                        CleanUpFiles(subDirectory.FullName, aFileExtention, daysToKeep, recursive);
                    }
                }
            }
        }

        /// <summary>
        /// Only the subdirectory of fromDirectory named after the current user is handled, so
        /// fromDirectory must exist. Its files move into toDirectory, created when needed; then the
        /// user folder is deleted, followed by fromDirectory itself if left empty.
        /// </summary>
        public static void MoveLogFiles(string fromDirectory, string toDirectory)
        {
            var rootDirectory = new DirectoryInfo(fromDirectory);
            var directories = rootDirectory.GetDirectories(Environment.UserName);

            if (directories.Length != 0)
            {
                var directory = directories[0];
                var files = directory.GetFiles();

                if (files.Length != 0)
                {
                    if (!Directory.Exists(toDirectory))
                    {
                        Directory.CreateDirectory(toDirectory);
                    }
                }

                foreach (var file in files)
                {
                    var newFile = Path.Combine(toDirectory, file.Name);
                    int increment = 1;

                    // On a name clash the file gets a counter and a .log extension: if app.log
                    // exists, app-1.log is tried, then app-2.log.
                    while (File.Exists(newFile))
                    {
                        newFile = Path.Combine(toDirectory,
                            string.Format("{0}-{1}.log", Path.GetFileNameWithoutExtension(file.Name), increment));

                        increment += 1;
                    }

                    file.MoveTo(newFile);

                }

                directory.Delete(true);
            }

            if (rootDirectory.GetDirectories().Length == 0 && rootDirectory.GetFiles().Length == 0)
            {
                rootDirectory.Delete();
            }
        }

        private static void CleanDirectory(string aDirectoryName, string aFileExtention, int daysToKeep = DefaultDaysToKeepFiles)
        {
            DirectoryInfo logDir = new DirectoryInfo(aDirectoryName);
            DateTime today = DateTime.Now;

            if (logDir.Exists)
            {
                // The pattern adds the dot, so the extension is passed without one, such as log.
                foreach (FileSystemInfo logFileInfo in logDir.GetFileSystemInfos($"*.{aFileExtention}"))
                {
                    // The later of write and creation time counts as the file's age.
                    DateTime logDate = logFileInfo.LastWriteTime > logFileInfo.CreationTime
                        ? logFileInfo.LastWriteTime
                        : logFileInfo.CreationTime;

                    // Compares whole days: with 120 days kept, a file last touched 120 days ago is
                    // kept and one touched 121 days ago is deleted.
                    if (logDate.AddDays(daysToKeep).Date < today.Date)
                    {
                        try
                        {
                            // Entries denied by permissions are left and the loop goes on; other
                            // errors propagate.
                            logFileInfo.Delete();
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // Just catch unauthorized access.
                        }
                    }
                }
            }
        }
    }
}
