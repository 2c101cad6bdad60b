using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PritaTo.Client.API
{
    /// <summary>
    /// COM bootstrapper that a caller can create before DraftMessage. Its static constructor
    /// registers an assembly resolver before any other type of the API is used, so that
    /// dependent assemblies are found in this assembly's directory.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("D4B2E6A1-8F3C-4D7E-A5C9-1E6B8D4F2A73")]
    public class ComBootstrapper : IComBootstrapper
    {
        /// <summary>
        /// Only the static constructor writes this, and the runtime runs that once per AppDomain,
        /// so the guard below never sees true there.
        /// </summary>
        private static bool _initialized;

        static ComBootstrapper()
        {
            // Resolve our own assemblies from this assembly's directory.
            if (!_initialized)
            {
                AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
                _initialized = true;
            }
        }

        /// <summary>
        /// Returns whether the assembly resolver has been registered.
        /// </summary>
        public bool IsInitialized()
        {
            return _initialized;
        }

        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            try
            {
                // CodeBase is a file URI, so it is unescaped and converted to a local path; for a
                // path containing spaces, "%20" becomes a space before the directory is taken.
                string directoryPath = Path.GetDirectoryName(Path.GetFullPath(Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath)));
                // Only the simple name is kept, so version, culture and public key token in the
                // request are ignored when matching a file in this folder.
                string assemblyName = new AssemblyName(args.Name).Name;
                string assemblyPath = Path.Combine(directoryPath, assemblyName + ".dll");
                if (File.Exists(assemblyPath))
                {
                    // LoadFrom loads into the load-from context, so dependencies of the loaded
                    // assembly can raise this event again.
                    return Assembly.LoadFrom(assemblyPath);
                }
            }
            catch
            {
                // Deliberately swallowed: return null so the CLR applies its normal probing.
            }
            return null;
        }
    }
}
