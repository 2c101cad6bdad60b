using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace PritaTo.Client.Common.UI
{
	/// <summary>
	/// Shared management of the WebView2 runtime environment and User Data Folder.
	/// </summary>
	public static class WebView2Helper
	{
		private static readonly object _lock = new object();
		private static Task<CoreWebView2Environment> _environment;
		private static bool _signInProfile;

		/// <summary>
		/// Switch this process to a separate sign-in User Data Folder. Only takes effect
		/// if called before the environment is created.
		/// </summary>
		public static void UseSignInProfile()
        {
            // Same lock as GetEnvironmentAsync, so the profile cannot switch between the check and
            // the creation of the environment.
            lock (_lock)
            {
                if (_environment != null)
                {
                    ErrorHandling.Log(
                        "WebView2 environment already created; the sign-in profile will not take effect.", true);
                    return;
                }

                _signInProfile = true;
            }
        }

		public static Task<CoreWebView2Environment> GetEnvironmentAsync()
        {
            lock (_lock)
            {
                // Retry if the previous creation failed.
                if (_environment == null || _environment.IsFaulted || _environment.IsCanceled)
                {
                    // The folder is read when the task is created; changing _signInProfile later
                    // does not affect an environment already created.
                    _environment = CoreWebView2Environment.CreateAsync(null, GetUserDataFolder());
                }

                // Every caller shares one task and therefore one environment while it is pending
                // or has succeeded.
                return _environment;
            }
        }

        /// <summary>
        /// _signInProfile is read without the lock, so the result can differ from the folder the
        /// cached environment is actually using.
        /// </summary>
        public static string GetUserDataFolder()
        {
            // One folder per host process, with a separate one for the sign-in profile.
            string profile = _signInProfile
                ? GetHostProcessName() + ".Login"
                : GetHostProcessName();
            string path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PritaTo",
                "WebView2",
                profile);
            return path;
        }

        private static string GetHostProcessName()
        {
            try
            {
                // MainModule can throw, for example when access is denied; that falls through to
                // the catch.
                string name = Path.GetFileNameWithoutExtension(
                    Process.GetCurrentProcess().MainModule.FileName);
                if (!string.IsNullOrEmpty(name)) return name;
            }
            catch (Exception ex)
            {
                // Fall back to a shared folder rather than failing the browser.
                ErrorHandling.LogOnce(ex, false);
            }

            // The same name is used for every host whose name cannot be read, so those hosts share
            // one folder and one gate.
            return "default";
        }
    }
}
