// Stand-in for the Squirrel auto-updater: there is no update server here, so UpdateApp finds no
// release and shortcuts are not made; SquirrelAwareApp runs the install hooks that an installer
// asks for on the command line (--squirrel-install|--squirrel-updated|--squirrel-uninstall <version>).
using System;
using System.Threading.Tasks;

namespace Squirrel
{
    public class UpdateManager : IDisposable
    {
        public UpdateManager(string urlOrPath)
        {
            UrlOrPath = urlOrPath;
        }

        public string UrlOrPath { get; }

        /// <summary>No update server: nothing is found, nothing is installed.</summary>
        public Task UpdateApp() => Task.FromResult<object>(null);

        public void CreateShortcutForThisExe() { }

        public void RemoveShortcutForThisExe() { }

        public void Dispose() { }
    }

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Runs the hook the command line asks for, then ends the process as the installer expects;
        /// without such an argument it returns and the program starts as usual.
        /// </summary>
        public static void HandleEvents(Action<Version> onInitialInstall = null, Action<Version> onAppUpdate = null, Action<Version> onAppUninstall = null)
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 3 || !Version.TryParse(args[2], out Version version))
                return;

            Action<Version> hook = args[1] == "--squirrel-install" ? onInitialInstall
                : args[1] == "--squirrel-updated" ? onAppUpdate
                : args[1] == "--squirrel-uninstall" ? onAppUninstall : null;
            if (hook == null)
                return;

            hook(version);
            Environment.Exit(0);
        }
    }
}
