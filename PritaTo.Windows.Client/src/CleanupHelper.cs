using System;
using System.Diagnostics;
using System.IO;

namespace PritaTo.Windows.Client
{
    /// <summary>
    /// Cleanup helper used before program exit
    /// </summary>
    internal static class CleanupHelper
    {
        /// <summary>
        /// Use when you need to close all instances of ourselves
        /// like when the system is shutting down
        /// </summary>
        public static void KillAll()
        {
            // The current process is spared by every pass below and killed last, so all other
            // copies are gone before this one exits.
            Process currentProcess = Process.GetCurrentProcess();

            // Since the process name changes sometimes, kill all with of all possible names.
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            names.AddRange(ExpandProcessName("PritaTo Email Encryption"));
            names.AddRange(ExpandProcessName("PritaTo Email Encryption Tray Icon"));
            names.AddRange(ExpandProcessName("PritaTo"));
            foreach (string name in names)
            {
                CloseAllInstancesByName(currentProcess.Id, name);
            }

            // And also by iterating all processes :(
            CloseAllInstancesByFilename(currentProcess.Id, "PritaToEmailEncryption.exe");
            CloseAllInstancesByFilename(currentProcess.Id, "PritaToEmailEncryptionTrayIcon.exe");
            CloseAllInstancesByFilename(currentProcess.Id, "PritaTo.exe");
            currentProcess.Kill();
        }

        private static System.Collections.Generic.List<string> ExpandProcessName(string baseName)
        {
            // Each base name yields three variants; for "PritaTo Email Encryption" these are that
            // name, "PritaToEmailEncryption" and "PritaTo Email Encryption (32 bit)".
            return new System.Collections.Generic.List<string>() { baseName, baseName.Replace(" ", ""), baseName + " (32 bit)" };
        }

        private static void CloseAllInstancesByName(int currentProcessId, string name)
        {
            foreach (Process process in Process.GetProcessesByName(name))
            {
                if (process.Id != currentProcessId)
                {
                    process.Kill();
                }
            }
        }

        /// <summary>
        /// Matches on the executable file name, catching copies whose process name fits none of the
        /// expanded names.
        /// </summary>
        private static void CloseAllInstancesByFilename(int currentProcessId, string filename)
        {
            foreach (Process process in Process.GetProcesses())
            {
                string processFile;
                try
                {
                    // Reading MainModule can throw for processes owned by other users or of a
                    // different bitness, so those are skipped.
                    processFile = Path.GetFileName(process.MainModule.FileName);
                }
                catch (Exception)
                {
                    // The modules of some processes cannot be read
                    continue;
                }

                if (processFile == filename && process.Id != currentProcessId)
                {
                    process.Kill();
                }
            }
        }
    }
}
