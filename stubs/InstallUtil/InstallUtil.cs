// Stand-in for the .NET Framework's installutil host. Mono's own installutil.exe gives an installer
// no Context and drops /Name=value parameters, and Mono's InstallContext reads every such value as
// "true". Usage: InstallUtil.exe [/u] [/Name=value ...] <assembly>: runs each [RunInstaller(true)]
// installer of the assembly, Install then Commit, or Uninstall with /u; its log goes to the console.
namespace InstallUtil
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public static class Program
    {
        public static void Main(string[] args)
        {
            bool uninstall = args.Contains("/u") || args.Contains("/uninstall");
            string path = Path.GetFullPath(args.Last());
            InstallContext context = new InstallContext(null, new[] { "LogToConsole=true" });
            foreach (string parameter in args.Where(arg => arg.StartsWith("/") && arg.Contains("=")))
            {
                string[] pair = parameter.Substring(1).Split(new[] { '=' }, 2);
                context.Parameters[pair[0]] = pair[1];
            }
            context.Parameters["assemblypath"] = path;
            foreach (Type type in Assembly.LoadFrom(path).GetTypes().Where(type => type.IsSubclassOf(typeof(Installer))))
            {
                RunInstallerAttribute run = type.GetCustomAttribute<RunInstallerAttribute>();
                if (run == null || !run.RunInstaller)
                {
                    continue;
                }
                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = context;
                Hashtable state = new Hashtable();
                if (uninstall)
                {
                    installer.Uninstall(state);
                }
                else
                {
                    installer.Install(state);
                    installer.Commit(state);
                }
            }
        }
    }
}
