// Stands in for installutil.exe (Mono's takes no parameters and runs Install for /u; its Installer base
// methods raise no events): "InstallHost <assembly> [/NAME=value ...] [/u]" runs the assembly's
// [RunInstaller(true)] installers with an InstallContext of the parameters: Before/Install/After and
// Committing/Commit/Committed with one saved state, or BeforeUninstall/Uninstall/AfterUninstall.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace InstallHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            // An option is -NAME[=value] or /NAME[=value]; a path such as /tmp/x.dll has a second '/' in its name.
            string[] parameters = args.Where(IsOption).Select(arg => arg.Substring(1)).ToArray();
            bool uninstall = parameters.Any(p => p.Equals("u", StringComparison.OrdinalIgnoreCase) || p.Equals("uninstall", StringComparison.OrdinalIgnoreCase));
            try
            {
                Assembly assembly = Assembly.LoadFrom(args.First(arg => !IsOption(arg)));
                foreach (Type type in assembly.GetTypes().Where(t => typeof(Installer).IsAssignableFrom(t) && (t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller ?? false)))
                {
                    Installer installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = new InstallContext();
                    // Mono's InstallContext keeps the '/' and lowercases the values: the parameters are set here.
                    foreach (string[] parameter in parameters.Select(p => p.Split(new[] { '=' }, 2)))
                    {
                        installer.Context.Parameters[parameter[0]] = parameter.Length > 1 ? parameter[1] : "true";
                    }
                    IDictionary state = new Hashtable();
                    Console.WriteLine("{0} {1}", uninstall ? "Uninstalling" : "Installing", type.FullName);
                    if (uninstall)
                    {
                        Run(installer, "OnBeforeUninstall", state, installer.Uninstall, "OnAfterUninstall");
                    }
                    else
                    {
                        Run(installer, "OnBeforeInstall", state, installer.Install, "OnAfterInstall");
                        Run(installer, "OnCommitting", state, installer.Commit, "OnCommitted");
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine((ex as TargetInvocationException)?.InnerException ?? ex);
                return 1;
            }
        }

        static bool IsOption(string arg) => arg.StartsWith("-") || (arg.StartsWith("/") && arg.Split('=')[0].LastIndexOf('/') == 0);

        static void Run(Installer installer, string before, IDictionary state, Action<IDictionary> step, string after)
        {
            Raise(installer, before, state);
            step(state);
            Raise(installer, after, state);
        }

        static void Raise(Installer installer, string handler, IDictionary state) =>
            typeof(Installer).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { state });
    }
}
