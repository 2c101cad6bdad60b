using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using PritaTo.Client.Common;

namespace PritaTo.Client.API
{
    /// <summary>
    /// Performs one-time per-process initialization of the API assembly.
    ///
    /// All paths that touch the API assembly call EnsureInitialized first. Idempotent and
    /// thread-safe.
    /// </summary>
    internal static class InitializationSingleton
    {
        private static readonly object _lock = new object();
        private static bool _initialized = false;

        public static void EnsureInitialized()
        {
            // The lock makes concurrent first calls wait, so setup runs exactly once and no caller
            // continues before it has finished.
            lock (_lock)
            {
                if (!_initialized)
                {
                    // This is written before the file listener exists, so on the first call it
                    // reaches only listeners that are already registered.
                    Trace.Write("Initializing PritaTo.Client.API...");
                    SetupAssemblyLoadResolution();
                    SetupTraceListening();
                    // This is set only after both setup steps, so an exception in either leaves it
                    // false and the next call tries again, which can add a second resolver
                    // handler.
                    _initialized = true;
                    Trace.WriteLine("Done.");
                }
            }
        }

        /// <summary>
        /// Routes Trace output to the local log file via a DiagnosticsLogTraceListener,
        /// unless one for that file is already registered.
        /// </summary>
        private static void SetupTraceListening()
        {
            bool alreadyAdded = false;
            // The loop starts at 1, so the listener at index 0 is never checked against the log
            // file name.
            for (int i = 1; i < Trace.Listeners.Count; i++)
            {
                if (Trace.Listeners[i].Name == ErrorHandling.LogFilePath)
                {
                    alreadyAdded = true;
                    break;
                }
            }

            if (!alreadyAdded)
            {
                // The listener is matched by its Name, so this relies on the new listener
                // reporting the log file path as its name; otherwise each call would add another.
                Trace.Listeners.Add(new DiagnosticsLogTraceListener(ErrorHandling.LogFilePath));
            }
        }

        /// <summary>
        /// Resolves assemblies that fail to load from this assembly's directory.
        /// </summary>
        private static void SetupAssemblyLoadResolution()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string directoryPath = Path.GetDirectoryName(Path.GetFullPath(Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath)));
            string assemblyName = new AssemblyName(args.Name).Name;
            string assemblyPath = Path.Combine(directoryPath, assemblyName + ".dll");
            // Unlike the bootstrapper's resolver, this one has no try/catch, so a failure in
            // LoadFrom propagates out of the resolve event.
            if (File.Exists(assemblyPath))
            {
                return Assembly.LoadFrom(assemblyPath);
            }
            return null;
        }
    }
}
