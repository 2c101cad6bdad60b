/*
 * Writes go only to the user's hive, while reads still fall back to machine values. A setting
 * supplied by the machine key therefore shows in the grid until the user changes it, and from then
 * on the user's value hides it. The DefaultValue attributes only tell the grid which values to
 * show as changed and what Reset restores. They match the defaults PritaToSettings uses when a
 * value is absent.
 */
using System.ComponentModel;

namespace PritaTo.Client.Common.UI
{
	/// <summary>
	/// Exposes the current user's general settings, shared by the add-in and the Windows client, to
	/// the "General" property grid. Like the add-in wrapper, every property reads and writes
	/// PritaToSettings.CurrentUser directly.
	/// </summary>
	public class MailAppOptionsBrowsableWrapperBase : AdvancedOptionsBrowsableWrapperBase
	{
		[Category("Diagnostics")]
		[Description("If 'True', extra detail about each operation is written to the diagnostics log.")]
		[DefaultValue(false)]
		[DisplayName("Advanced Logging")]
		public bool AdvancedLogging
		{
			get
			{
				return PritaToSettings.CurrentUser.AdvancedLogging;
			}
			set
			{
				PritaToSettings.CurrentUser.AdvancedLogging = value;
			}
		}

		[Category("Diagnostics")]
		[Description("If 'True', every MAPI property read or written is recorded in the diagnostics log.")]
		[DefaultValue(false)]
		[DisplayName("MAPI Logging")]
		public bool MapiLogging
		{
			get
			{
				return PritaToSettings.CurrentUser.MapiLogging;
			}
			set
			{
				PritaToSettings.CurrentUser.MapiLogging = value;
			}
		}

		[Category("Diagnostics")]
		[Description("If 'True', unexpected errors are reported to PritaTo to help improve the product.")]
		[DefaultValue(false)]
		[DisplayName("Report Errors")]
		public bool ReportErrors
		{
			get
			{
				return PritaToSettings.CurrentUser.ReportErrors;
			}
			set
			{
				PritaToSettings.CurrentUser.ReportErrors = value;
			}
		}

		[Category("Windows Client")]
		[Description("If 'True', signing in from Outlook is handed to the PritaTo Windows Client, so both share one session.")]
		[DefaultValue(false)]
		[DisplayName("Sign In Through Windows Client")]
		public bool SyncWithWinClient
		{
			get
			{
				return PritaToSettings.CurrentUser.SyncWithWinClient;
			}
			set
			{
				PritaToSettings.CurrentUser.SyncWithWinClient = value;
			}
		}

		/// <summary>
		/// SetMailToDefault builds the mailto: command from this path when it is given none, so
		/// editing it changes what that registration points at. An empty value makes it fall back
		/// to the running program.
		/// </summary>
		[Category("Windows Client")]
		[Description("The full path of the PritaTo Windows Client program, set by the installer.")]
		[DefaultValue("")]
		[DisplayName("Windows Client Path")]
		public string WinClientPath
		{
			get
			{
				return PritaToSettings.CurrentUser.WinClientPath;
			}
			set
			{
				PritaToSettings.CurrentUser.WinClientPath = value;
			}
		}
	}
}
