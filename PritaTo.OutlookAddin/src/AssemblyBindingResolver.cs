using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// Handles AppDomain.AssemblyResolve for a fixed set of bundled assemblies by loading them
    /// from the add-in's own directory via Assembly.LoadFrom. Any other unresolved name returns
    /// null, which leaves the host's normal resolution unchanged.
    /// </summary>
    static class AssemblyBindingResolver
    {
        private static bool _installed;

        public static void Install()
        {
            // Guards against subscribing twice, since a second handler would run every resolution
            // again.
            if (_installed)
            {
                return;
            }

            _installed = true;
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
        }

        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            try
            {
                string simpleName = new AssemblyName(args.Name).Name;
                // Names outside the fixed list return null at once, so other failed bindings
                // follow the host's normal path.
                if (Array.IndexOf(ResolvedAssemblies, simpleName) < 0)
                {
                    return null;
                }

                string candidatePath = Path.Combine(GetAddinDirectory(), simpleName + ".dll");
                if (!File.Exists(candidatePath))
                {
                    return null;
                }

                // LoadFrom loads from this folder. A version mismatch between the request and the
                // file on disk is not checked here.
                return Assembly.LoadFrom(candidatePath);
            }
            catch (Exception resolveError)
            {
                Trace.WriteLine("AssemblyBindingResolver failed: " + resolveError.Message);
                return null;
            }
        }

        /// <summary>
        /// Simple names of the assemblies that are resolved from the add-in directory.
        /// </summary>
        private static readonly string[] ResolvedAssemblies =
            new string[] { "AngleSharp", "AngleSharp.Css", "HtmlSanitizer", "System.Buffers", "System.Memory", "System.Runtime.CompilerServices.Unsafe", "System.Text.Encoding.CodePages", "System.Collections.Immutable" };

        private static string GetAddinDirectory()
        {
            Assembly addinAssembly = typeof(AssemblyBindingResolver).Assembly;
            if (!string.IsNullOrEmpty(addinAssembly.Location))
            {
                return Path.GetDirectoryName(addinAssembly.Location);
            }
            // Fall back to CodeBase when Location is empty.
            return Path.GetDirectoryName(new Uri(addinAssembly.CodeBase).LocalPath);
        }
    }
}
