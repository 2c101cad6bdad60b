using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace PritaTo.Client.Common.UI
{
    /// <summary>
    /// Serializes access to the WebView2 User Data Folder across processes.
    /// <para />
    /// Callers can check Contended after acquiring to learn whether another process
    /// was holding the folder.
    /// </summary>
    public sealed class WebView2FolderGate : IDisposable
	{
		/// <summary>
		/// How long to wait for the other holder to release the folder.
		/// </summary>
		public const int DEFAULT_TIMEOUT_MS = 15000;

		/// <summary>
		/// Named kernel mutex shared by every process that uses the same User Data Folder; it is
		/// null when creation failed.
		/// </summary>
		private readonly Mutex _mutex;
        private readonly bool _contended;
        /// <summary>
        /// Tracks ownership so Dispose releases only a mutex this thread acquired, and never
        /// releases it twice.
        /// </summary>
        private bool _held;

        private WebView2FolderGate(Mutex mutex, bool held, bool contended)
        {
            this._mutex = mutex;
            this._held = held;
            this._contended = contended;
        }

        /// <summary>
        /// True if another process was holding the folder when this one arrived.
        /// </summary>
        public bool Contended { get { return this._contended; } }

        /// <summary>
        /// Gate on this process's User Data Folder.
        /// </summary>
        public static WebView2FolderGate Enter()
		{
			return WebView2FolderGate.Enter(
				GetGateName(WebView2Helper.GetUserDataFolder()),
				DEFAULT_TIMEOUT_MS);
		}

		public static WebView2FolderGate Enter(string name, int timeoutMs)
		{
			Mutex mutex;
			try
			{
				// Created without initial ownership; ownership comes only from WaitOne below.
				mutex = new Mutex(false, name);
			}
			catch (Exception ex)
			{
				ErrorHandling.Log(ex, false);
				// A gate with no mutex lets the caller carry on unserialized; its Dispose then
				// does nothing.
				return new WebView2FolderGate(null, false, false);
			}

			bool contended = false;
			bool held;
			try
			{
				// A zero-timeout try first tells an uncontended entry apart from one that had to
				// wait, which sets Contended.
				held = mutex.WaitOne(0);
				if (!held)
				{
					Trace.Write("WebView2: another process holds the user data folder; waiting up to "
						+ (timeoutMs / 1000) + " seconds.");
					contended = true;
					// On timeout the gate is still returned, unheld, so the browser starts anyway
					// rather than failing.
					held = mutex.WaitOne(timeoutMs);
					if (!held)
					{
						Trace.Write("WebView2: the user data folder did not come free; continuing without it.");
					}
				}
			}
			catch (AbandonedMutexException)
			{
				// The previous holder died without releasing. Windows hands the mutex over;
				// that is what we are here for, and the folder is not busy.
				held = true;
				// Ownership has passed to this thread, so Dispose must release it.
				contended = false;
			}

			return new WebView2FolderGate(mutex, held, contended);
		}

		/// <summary>
		/// The folder is part of the name, so each folder gets its own gate.
		/// Hashed rather than used directly: paths contain colons and backslashes, which
		/// are awkward in a kernel object name, and comparison must be case-insensitive
		/// because the same folder can be reached as C:\... and c:\....
		/// </summary>
		private static string GetGateName(string userDataFolder)
		{
			using (var sha1 = new SHA1CryptoServiceProvider())
			{
				string hash = Convert.ToBase64String(
					sha1.ComputeHash(Encoding.UTF8.GetBytes(userDataFolder.ToLowerInvariant())));
				// Base64 characters '/', '+' and '=' are stripped, leaving only letters and
				// digits; '/' would be read as a path separator in a kernel object name.
				return "PritaTo.WebView2." + hash.Replace("=", "").Replace("/", "").Replace("+", "");
			}
		}

		public void Dispose()
        {
            // Nothing to release or dispose when mutex creation failed.
            if (this._mutex == null) return;
            try
            {
                if (this._held)
                {
                    // ReleaseMutex must run on the thread that acquired the mutex, or it throws.
                    this._mutex.ReleaseMutex();
                    this._held = false;
                }
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex, false);
            }
            finally
            {
                // The handle is closed even if releasing failed.
                this._mutex.Dispose();
            }
        }
    }
}
