/*
 * Tracks temporary files and directories for deletion in two layers: per-instance lists and static
 * global lists shared by all instances. Each Add call records the path in both. DeleteNow, which
 * Dispose also runs, removes one global occurrence per path and deletes the item only when no
 * other registration is left, so the global lists work as reference counts. Files are deleted
 * before directories. DeleteGlobalNow empties both global lists at once, including paths added
 * through the static AddGlobal methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace PritaTo.Client.Common
{
    public class TempFileManager: IDisposable
    {
        private List<string> _tempFiles = new List<string>();
        private List<string> _tempDirs = new List<string>();
        /// <summary>
        /// Guarded by locking the list itself; a path appears once per registration, so two
        /// managers adding the same file leave two entries.
        /// </summary>
        private static List<string> global_tempFiles = new List<string>();
        private static List<string> global_tempDirs = new List<string>();

        public void AddFile(string tempFile)
        {
            lock (global_tempFiles)
            {
                global_tempFiles.Add(tempFile);
            }
            _tempFiles.Add(tempFile);
        }

        public void AddDirectory(string tempDir)
        {
            lock (global_tempDirs)
            {
                global_tempDirs.Add(tempDir);
            }
            _tempDirs.Add(tempDir);
        }

        /// <summary>
        /// Builds a path in the system temp folder and tries to free it by deleting any existing
        /// file. If that fails, a counter suffix is added to the original name: 'report.pdf'
        /// becomes 'report (2).pdf', then 'report (3).pdf'. The loop stops once the counter reaches
        /// 100 and returns the last candidate even if it still exists. The path is not registered
        /// for cleanup.
        /// </summary>
        public static string GetTempFilePath(string shortFileName)
        {
            string tempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), shortFileName);
            int n = 1;
            while (File.Exists(tempFilePath) && n < 100)
            {
                try
                {
                    File.Delete(tempFilePath);
                }
                catch { }
                if (File.Exists(tempFilePath))
                {
                    string tempFileShortName = Path.GetFileNameWithoutExtension(shortFileName);
                    tempFileShortName += " (" + (++n).ToString() + ")";
                    string extension = Path.GetExtension(shortFileName);
                    if (!String.IsNullOrEmpty(extension))
                    {
                        tempFileShortName += extension;
                    }
                    tempFilePath = Path.Combine(Path.GetTempPath(), tempFileShortName);
                }
                else
                {
                    break;
                }
            }
            return tempFilePath;
        }

        public void Dispose()
        {
            DeleteNow();
        }

        public void DeleteNow()
        {
            DeleteFilesNow();
            DeleteDirectoriesNow();
        }

        private void DeleteFilesNow()
        {
            foreach (string path in _tempFiles)
            {
                bool canDelete;
                lock (global_tempFiles)
                {
                    // Removes one occurrence only. After two managers add the same path, the first
                    // to dispose finds a copy left and skips the delete; the second deletes the
                    // file.
                    global_tempFiles.Remove(path);
                    canDelete = !global_tempFiles.Contains(path);
                }
                if (canDelete)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch
                    {
                        // A failed delete puts the path back in the global list so DeleteGlobalNow
                        // can still find it, and a background task retries.
                        lock (global_tempFiles)
                        {
                            global_tempFiles.Add(path);
                        }
                        string thisPath = path;
                        Task.Factory.StartNew(() =>
                        {
                            Exception ex = null;
                            // Retries up to four times, two seconds apart, holding the global lock
                            // during each attempt. The first success ends the task; after the last
                            // failure only the last exception is traced.
                            for (int i = 0; i < 4; ++i)
                            {
                                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));
                                lock (global_tempFiles)
                                {
                                    try
                                    {
                                        File.Delete(thisPath);
                                        return;
                                    }
                                    catch (Exception ex2)
                                    {
                                        ex = ex2;
                                    }
                                    global_tempFiles.Remove(path);
                                }
                            }
                            if (ex != null)
                            {
                                System.Diagnostics.Trace.WriteLine(ex.ToString());
                            }
                        });
                    }
                }
            }
            // Cleared even when deletes failed or were skipped, so a second DeleteNow does nothing
            // for these paths.
            _tempFiles.Clear();
        }

        private void DeleteDirectoriesNow()
        {
            foreach (string dir in _tempDirs)
            {
                bool canDelete;
                lock (global_tempDirs)
                {
                    global_tempDirs.Remove(dir);
                    canDelete = !global_tempDirs.Contains(dir);
                }
                if (canDelete)
                {
                    try
                    {
                        // Without the recursive flag this only removes an empty directory, which
                        // is why files are deleted first.
                        Directory.Delete(dir);
                    }
                    catch(Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                        // Re-registered globally so a later DeleteGlobalNow can try again;
                        // directories get no background retry.
                        lock (global_tempDirs)
                        {
                            global_tempDirs.Add(dir);
                        }
                    }
                }
            }
            _tempDirs.Clear();
        }

        public static void DeleteGlobalNow()
        {
            DeleteGlobalFilesNow();
            DeleteGlobalDirectoriesNow();
        }

        private static void DeleteGlobalFilesNow()
        {
            lock (global_tempFiles)
            {
                // Each entry is tried, duplicates included. Failures are only traced, and the list
                // is cleared either way, so nothing is retried.
                foreach (string path in global_tempFiles)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex);
                    }
                }
                global_tempFiles.Clear();
            }
        }

        private static void DeleteGlobalDirectoriesNow()
        {
            lock (global_tempDirs)
            {
                foreach (string dir in global_tempDirs)
                {
                    try
                    {
                        Directory.Delete(dir);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex);
                    }
                }
                global_tempDirs.Clear();
            }
        }

        /// <summary>
        /// Registers the path only globally, with no instance tracking, so only DeleteGlobalNow
        /// removes it.
        /// </summary>
        public static void AddGlobalFile(string path)
        {
            lock (global_tempFiles)
            {
                global_tempFiles.Add(path);
            }
        }

        public static void AddGlobalDirectory(string path)
        {
            lock (global_tempDirs)
            {
                global_tempDirs.Add(path);
            }
        }
    }
}
