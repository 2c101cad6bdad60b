/*
 * For per-user installs only, starts a timer that first fires after five minutes and then hourly.
 * Each tick asks the update handler to install any available update from the configured web
 * service URL, but only once the configured check interval has passed since the last recorded
 * check.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using PritaTo.Client.Common.AutoUpdate;
using System.Security.Principal;

namespace PritaTo.Client.Common.AutoUpdate {
	public class AutoUpdateChecker  {

		private Timer _timer;

		public AutoUpdateChecker() {
			if (InstallationDetails.Current.Scope == InstallScope.PerUser) {
				SetupUpdateCheckerPerUser();
			}
		}

		#region Machine Install Support

		private void SetupUpdateCheckerPerUser() {
			_timer = new Timer(_timer_TimerCallback, this, (int) TimeSpan.FromMinutes(5).TotalMilliseconds, (int) TimeSpan.FromHours(1).TotalMilliseconds);
		}

		private void _timer_TimerCallback(object state) {
			// The hourly tick only polls; the real pacing comes from the saved last-check time
			// plus the user's interval. For example, with a one-day interval, about 23 of every 24
			// ticks do nothing.
			if (DateTime.Now > PritaToState.CurrentUser.LastCheckForUpdate.Add(PritaToSettings.CurrentUser.CheckForUpdateInterval)) {
				CheckForUpdateNow();
			}
		}

		

		public static void CheckForUpdateNow() {
			var checker = new AutoUpdateHandlerForOutlookAddinInProcess(InstallationDetails.Current);
			checker.InstallUpdateIfAvailable(new Uri(PritaToSettings.CurrentUser.WebServiceUrl), Account.LastUsedUsername);
		}

		#endregion
	}
}
