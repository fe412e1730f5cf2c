using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SharedCode
{
    /// <summary>
    /// The debug engine loads this component into a process whose binding policy knows nothing of
    /// the assemblies it ships with. Registered once, this answers a failed load by simple name:
    /// with the copy already loaded, else with the file of that name beside this assembly, so any
    /// version asked for binds to the one that ships.
    /// </summary>
    public static class AssemblyRedirector
    {
        private static readonly object RegisterLock = new object();
        private static bool s_registered;

        public static void Register()
        {
            lock (RegisterLock)
            {
                if (s_registered)
                {
                    return;
                }
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                s_registered = true;
            }
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;

            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
            if (loaded != null)
            {
                return loaded;
            }

            string directory = Path.GetDirectoryName(typeof(AssemblyRedirector).Assembly.Location);
            string path = Path.Combine(directory, name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }
    }
}
