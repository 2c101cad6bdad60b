/*
 * Adapts the user's add-in settings for a property grid. The attributes on each property set its
 * grid category, label, help text and default value. Most properties pass values straight through.
 * A few translate or cascade: requiring protection also forces both new-message defaults to
 * Required, and the attachment threshold is shown in megabytes but stored in bytes. Two settings
 * report that a restart is needed, but only when the value actually changes.
 */
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace PritaTo.Client.Common.UI
{
	/// <summary>
	/// Exposes the current user's add-in settings to a property grid. Every property reads and
	/// writes PritaToSettings.CurrentUser directly, so a grid edit takes effect at once with no
	/// separate save step.
	/// </summary>
	public class OutlookAddinAdvancedOptionsBrowsableWrapper : AdvancedOptionsBrowsableWrapperBase
	{
		/// <summary>
		/// The DefaultValue attributes let the property grid tell a changed value from its default
		/// and offer Reset; they do not change what is stored.
		/// </summary>
		[Category("Compose")]
		[Description("Require that all messages sent from Outlook are Protected.  Overrides ProtectNewMailByDefault flag.")]
		[DefaultValue(false)]
		[DisplayName("Require Message Protected")]
		public bool MessageProtectedRequired
		{
			get
			{
				return PritaToSettings.CurrentUser.MessageProtectedRequired;
			}
			set
			{
				// The flag is stored first, then cascaded. Only true cascades: setting false
				// leaves both default modes as they are, so they stay Required until the user
				// changes them on their own.
				PritaToSettings.CurrentUser.MessageProtectedRequired = value;
				if (value)
				{
					PritaToSettings.CurrentUser.ProtectNewMailDefaultSetting = PritaToSettings.NewMessageDefaultMode.Required;
					PritaToSettings.CurrentUser.ThirdPartyNewMessageDefaultSetting = PritaToSettings.ThirdPartyDefaultMode.Required;
				}
			}
		}

		[Category("Compose")]
		[Description("If 'True', a 'Send Protected' button will appear on the compose ribbon in the Security group.  This button sends the message using PritaTo encryption without using the standard Outlook Send button.")]
		[DefaultValue(false)]
		[DisplayName("Show Send Protected Button")]
		public bool ShowSendProtectedButton
		{
			get
			{
				return PritaToSettings.CurrentUser.ShowSendProtectedButton;
			}
			set
			{
				PritaToSettings.CurrentUser.ShowSendProtectedButton = value;
			}
		}

		[Category("Compose")]
		[Description("If set to SendToInbox, you will receive an email notification from the server, usually in your Inbox with 'Sent:' prefixed on the subject.")]
		[DefaultValue(PritaToSettings.SentItemMode.Automatic)]
		[DisplayName("Sent Items")]
		public PritaToSettings.SentItemMode SentItemHandling
		{
			get
			{
				return PritaToSettings.CurrentUser.SentItemHandling;
			}
			set
			{
				PritaToSettings.CurrentUser.SentItemHandling = value;
			}
		}

		[Category("Incoming Mail")]
		[Description("If set to 'Auto' or 'Enabled', incoming mail will be checked for a protected attachment and update the user interface accordingly.")]
		[DefaultValue(PritaToSettings.IncomingScanMode.Auto)]
		[DisplayName("Scan Incoming Mail")]
		public PritaToSettings.IncomingScanMode ScanIncomingMode
		{
			get
			{
				return PritaToSettings.CurrentUser.ScanIncomingMode;
			}
			set
			{
				// The comparison must come before the assignment, or the values would always
				// match; choosing the current value again raises no restart notice.
				if (value != PritaToSettings.CurrentUser.ScanIncomingMode)
				{
					TellOutlookUserNeedRestart();
				}
				PritaToSettings.CurrentUser.ScanIncomingMode = value;
			}
		}

		[Category("Incoming Mail")]
		[Description("If 'True', message will be checked for a protected attachment and update the user interface accordingly when you click on it in the message list.")]
		[DefaultValue(true)]
		[DisplayName("Detect on Selection")]
		public bool DetectMailOnSelection
		{
			get
			{
				// Shown as DetectMailOnSelection but backed by the ScanMailOnSelection setting.
				return PritaToSettings.CurrentUser.ScanMailOnSelection;
			}
			set
			{
				PritaToSettings.CurrentUser.ScanMailOnSelection = value;
			}
		}

		[Category("Compose")]
		[Description("If 'True', messages you create will be in the 'Message Protected' state.  If 'False', new message you create will not be protected by default.  If 'Required', new message you create will require protection.")]
		[DefaultValue(PritaToSettings.NewMessageDefaultMode.True)]
		[DisplayName("Protect New Messages by Default")]
		public PritaToSettings.NewMessageDefaultMode ProtectNewMailByDefault
		{
			get
			{
				return PritaToSettings.CurrentUser.ProtectNewMailDefaultSetting;
			}
			set
			{
				// Changes only this setting; MessageProtectedRequired is left as it is, even when
				// this is set below Required.
				PritaToSettings.CurrentUser.ProtectNewMailDefaultSetting = value;
			}
		}

		[Category("Compose")]
		[Description("If 'True', messages create by third party software will be in the 'Message Protected' state.  If 'False', the new message created will not be protected by default.  If 'Required', new message creatde will require protection.")]
		[DefaultValue(PritaToSettings.ThirdPartyDefaultMode.True)]
		[DisplayName("Protect Third Party Messages by Default")]
		public PritaToSettings.ThirdPartyDefaultMode ThirdPartyMode
		{
			get
			{
				return PritaToSettings.CurrentUser.ThirdPartyNewMessageDefaultSetting;
			}
			set
			{
				PritaToSettings.CurrentUser.ThirdPartyNewMessageDefaultSetting = value;
			}
		}

		[Category("Large Attachments")]
		[Description("The size, in megabytes, that the PritaTo add-in should treat attachments as large.")]
		[DefaultValue(15)]
		[DisplayName("Large Attachment Detection Threshold")]
		public int LargeAttachmentSoftThreshold
		{
			get
			{
				// Stored in bytes and shown as whole megabytes, truncated by integer division:
				// 15728640 bytes gives 15, and 20971519 bytes gives 19.
				var rv = (int)PritaToSettings.CurrentUser.LargeAttachmentSoftThreshold / 1024 / 1024;
				return rv;
			}
			set
			{
				// The 1024L factors make the product a long, so large megabyte counts do not
				// overflow int: 15 becomes 15728640 bytes.
				PritaToSettings.CurrentUser.LargeAttachmentSoftThreshold = value * 1024L * 1024L;
			}
		}

		[Category("Large Attachments")]
		[Description("Setting to True will tell Outlook to ignore the max message size policy from the Exchange server.")]
		[DefaultValue(false)]
		[DisplayName("Ignore Exchange Max Message Size")]
		public bool OverrideMaxMessageSize
		{
			get
			{
				return PritaToSettings.CurrentUser.OverrideMaxMessageSize;
			}
			set
			{
				// As with ScanIncomingMode, the value is compared before it is stored, so only a
				// real change prompts for a restart.
				if (value != PritaToSettings.CurrentUser.OverrideMaxMessageSize)
				{
					TellOutlookUserNeedRestart();
				}
				PritaToSettings.CurrentUser.OverrideMaxMessageSize = value;
			}
		}


		[Category("Large Attachments")]
        [Description("If 'Manual', the user should click 'Attach Large File' to optimize large attachments in Outlook. If 'Disabled', PritaTo will not attempt to detect large file attachments.  If 'Automatic', PritaTo will disable detection if a known third-party attachment-handling add-in is loaded.  If 'AlwaysBySize', PritaTo will detect large attachments regardless if a known third-party add-in is loaded.")]
        [DefaultValue(PritaToSettings.LargeAttachmentDetectionMode.Automatic)]
		[DisplayName("Large Attachment Detection Mode")]
		public PritaToSettings.LargeAttachmentDetectionMode LargeAttachmentDetection
		{
			get
			{
				return PritaToSettings.CurrentUser.LargeAttachmentDetection;
			}
			set
			{
				PritaToSettings.CurrentUser.LargeAttachmentDetection = value;
			}
		}

	}
}
