/*
 * Tracks each open Outlook explorer window in a static registry and records which one is active,
 * so print handlers act only in that window. When the selection changes, it unbinds the read-mail
 * tracker for the previous item, then binds a tracker to a single selected mail item, scanning
 * that item first if the user's settings ask for it. Activation refreshes the sign-in status and,
 * when flagged, builds the command bars. Static helpers open the options dialog, compose a
 * diagnostics email with account, store and add-in details plus the log file, and start a new
 * message tied to the current folder's account. DisposeAll removes the menu controls and disposes
 * each wrapper, then clears the registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

using Exception = System.Exception;
using Account = Microsoft.Office.Interop.Outlook.Account;
using Settings = PritaTo.Client.Common.PritaToSettings;
using PritaTo.Client.Common;
using PritaTo.Client.Common.UI;


namespace PritaTo.OutlookAddin
{
	/// <summary>
	///	Represents one instance of the Outlook explorer
	/// </summary>
	internal partial class ExplorerWrapper : IDisposable
	{
		/// <summary>
		/// Registry of every wrapper made by Create. InvalidateCommandBars and DisposeAll walk this
		/// list.
		/// </summary>
		private static List<ExplorerWrapper> s_wrappers = new List<ExplorerWrapper>();
		/// <summary>
		/// Set to the wrapper whose explorer last raised Activate. Only that same wrapper's
		/// Deactivate clears it, so it is null while no explorer is active.
		/// </summary>
		private static ExplorerWrapper s_activeWrapper = null;

		private readonly object missing;
		private string _wrapperKey;
		private Explorer _explorer;
		/// <summary>
		/// Key returned by ReadMailItemEventWrapper.BindEvents for the mail item being tracked. It
		/// is null when nothing is bound.
		/// </summary>
		private string _selectedTrackerKey;

		private CommandBarWrapper _commandBarWrapper;
		private CommandBarButton _filePrint;
		private CommandBarButton _filePrintPreview;

		private PritaToCommandBarPopup _menuPritaTo;

		/// <summary>
		/// When true, the next Activate builds the command bars and clears the flag, so later
		/// activations skip the build.
		/// </summary>
		private bool _createCommandBarsOnActivate;

		/// <summary>
		/// Factory method for creating ExplorerWrapper objects.
		/// This is the only way to create the objects.
		/// The objects are registered in a static list of explorer wrappers.
		/// </summary>
		public static ExplorerWrapper Create(Explorer explorer)
		{
			// Every wrapper built here is added to s_wrappers before it is returned.
			var wrapper = new ExplorerWrapper(explorer);
			s_wrappers.Add(wrapper);
			return wrapper;
		}

		private bool ShouldCreateCommandBars
		{
			// Command bars apply only to major versions 12 and below. For example, version 14
			// gives false, so InvalidateCommandBarsInternal does nothing.
			get => ApplicationWrapper.Current.MajorVersion <= 12;
		}

		private void ExplorerWrapper_InlineResponse(object Item)
		{
			// Looks up an existing inline-response wrapper for this explorer, or creates one.
			ComposeInlineResponseWrapper.FindOrCreate(_explorer);
		}

		private void ExplorerWrapper_Activate()
		{
			s_activeWrapper = this;

			ApplicationWrapper.Current.RefreshSignInStatusIfChanged();

			if (_createCommandBarsOnActivate)
			{
				// The flag is cleared before the build, so the command bars are built on the first
				// flagged activation only.
				_createCommandBarsOnActivate = false;

				CreateCommandBars(0);
			}
		}

		private void ExplorerWrapper_Deactivate()
		{
			if (s_activeWrapper == this)
				s_activeWrapper = null;
		}

		private void _filePrint_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			// A wrapper that is not the active explorer returns without touching CancelDefault.
			if (!IsActive) return;

			// The built-in action goes ahead unless the read form region's OnPrint sets
			// CancelDefault to true.
			CancelDefault = false;

			ReadFormRegion form = FindActiveReadForm();

			if (form != null)
				form.OnPrint(ref CancelDefault);
		}

		private void _filePrintPreview_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			if (!IsActive) return;

			CancelDefault = false;

			ReadFormRegion form = FindActiveReadForm();

			// Print preview goes through the same OnPrint call as print.
			if (form != null)
				form.OnPrint(ref CancelDefault);
		}

		private ReadFormRegion FindActiveReadForm()
		{
			Selection selection = _explorer.Selection;
			// Selection is 1-based, so index 1 is the only item. No selection, more than one item,
			// or a non-mail item all give null.
			if (selection != null && selection.Count == 1)
				if (selection[1] is MailItem item)
					return ReadFormRegion.Find(item, false);

			return null;
		}

		public static void ShowOptions()
		{
			var dlg = new OptionsForm();
			bool sendLogOnClose = false;
			// A request to send the log closes the dialog and only sets a flag. The mail is
			// composed after ShowDialog returns and the modal dialog is gone.
			dlg.SendDiagnosticsLog += delegate (object sender, EventArgs e)
			{
				dlg.Close();

				sendLogOnClose = true;
			};

			dlg.ShowDialog(ApplicationWrapper.Current.ActiveWin32Window);

			// The UI is invalidated after every close, whether or not any option changed.
			ApplicationWrapper.Current.InvalidateUI();

			if (sendLogOnClose)
				SendLog();
		}

		private static void SendLog()
		{
			try
			{
				ErrorHandling.Log("Creating email to send log...", true);

				// Each section is gathered in its own try block, so a failure leaves only that
				// section empty. On versions below 12, the account and store sections stay empty.
				var accountInfo = "";
				try
				{
					if (ApplicationWrapper.Current.MajorVersion >= 12)
					{
						// Each account adds one line of the form "name, address (type)".
						foreach (Account account in ApplicationWrapper.Current
							.Outlook.Session.Accounts.AsEnumerable())
							accountInfo += account.DisplayName + ", " +
							account.SmtpAddress + " (" + account.AccountType + ")\n";
					}
				}
				catch { }

				var storeInfo = "";
				try
				{
					if (ApplicationWrapper.Current.MajorVersion >= 12)
					{
						foreach (Store store in ApplicationWrapper.Current.Outlook.Session.Stores.AsEnumerable())
							storeInfo += store.DisplayName + ", " +
							store.ExchangeStoreType + (store.IsCachedExchange ? ", Cached Exchange" : "") +
							(store.IsDataFileStore ? ", Data File Store" : "") + "\n";
					}
				}
				catch { }

				var addinInfo = "";
				try
				{
					// The add-in entries are read through dynamic, so Description, ProgId and
					// Connect are resolved at run time.
					foreach (dynamic addin in ApplicationWrapper.Current.Outlook.COMAddIns)
						addinInfo += addin.Description + ", " +
							addin.ProgId + (addin.Connect ? ", Connect" : ", Not Connect") + "\n";
				}
				catch { }

				string sSubject = "PritaTo Outlook Add-in Log";
				string sBody =
					"Version:\n" + PritaToClientWrapper.ClientUserAgent +
					"\n\n\nAdd-ins:\n" + addinInfo +	"\n\nAccounts:\n" + accountInfo +
					"\n\nMessage stores:\n" + storeInfo;

				// The same report text also goes to trace output before the mail is built.
				Trace.WriteLine(sBody);

				var item = (MailItem)ApplicationWrapper.Current.Outlook.CreateItem(OlItemType.olMailItem);
				item.Subject = sSubject;
				item.BodyFormat = OlBodyFormat.olFormatPlain;
				item.Recipients.Add("support@vendor.example");

				try
				{
					// Message protection is turned off for the diagnostics mail. If this fails,
					// the mail is still created.
					var composeSettings = ComposeMessageSettings.GetForItem(item);
					composeSettings.ProtectMessage = false;
					ComposeMessageSettings.SetForItem(item, composeSettings);
				}
				catch { }

				// The log file is attached only if it exists on disk.
				if (System.IO.File.Exists(ErrorHandling.LogFilePath))
					item.Attachments.Add(ErrorHandling.LogFilePath);
				item.Body = sBody;
				// Display(false) opens the mail without blocking, so the user reviews and sends
				// it.
				item.Display(false);

				ErrorHandling.Log("Creating email to send log...", true);
			}
			catch (Exception e)
			{
				// Any failure while building the mail goes to error handling instead of being
				// thrown.
				ErrorHandling.Handle(e, false);
			}
		}

		/// <summary>
		/// True only for the wrapper most recently activated and not deactivated since.
		/// </summary>
		public bool IsActive => (s_activeWrapper != null && s_activeWrapper == this);
		private void _explorer_ViewSwitch()
		{
			InvalidateCommandBarsInternal();
		}

		/// <summary>
		/// Calls InvalidateCommandBars on all instances of the ExplorerWrapper.
		/// <remarks>
		/// Should be invoked only from MainThread.
		/// </remarks>
		/// </summary>
		public static void InvalidateCommandBars()
		{
			foreach (var wrapper in s_wrappers)
			{
                try
                {
					// A failure in one wrapper is logged, and the loop goes on with the rest.
					wrapper.InvalidateCommandBarsInternal();
                }
				catch (Exception ex)
                {
					ErrorHandling.Log(ex, true);
                }
			}
		}

		private void InvalidateCommandBarsInternal()
		{
			// Nothing happens on newer versions, or before the menu has been created.
			if (ShouldCreateCommandBars && _menuPritaTo != null)
			{
				CommandBar commandBar = _explorer.CommandBars.ActiveMenuBar;

				_menuPritaTo.Invalidate(commandBar);
			}
		}

		/// <summary>
		/// Static helper method to dispose of all objects in the register of ExplorerWrappers.
		/// <note>
		/// The object are also removed from the static list of explorer wrappers.
		/// </note>
		/// </summary>
		/// <remarks>
		/// Should be invoked only from MainThread.
		/// </remarks>
		public static void DisposeAll()
		{
			List<ExplorerWrapper> list = new List<ExplorerWrapper>();
			// The loop walks a copy, so it is unaffected if Dispose changes s_wrappers.
			list.AddRange(s_wrappers);

			foreach (var wrapper in list)
			{
				if (wrapper._commandBarWrapper != null)
				{
                    try
                    {
						CommandBar commandBar = wrapper._explorer.CommandBars.ActiveMenuBar;
						// Menu controls are removed from the active menu bar first. A failure is
						// logged, and Dispose still runs.
						wrapper._commandBarWrapper.DeleteControls(commandBar);
                    }
					catch (Exception ex)
                    {
						ErrorHandling.Log(ex, false);
                    }
				}
				wrapper.Dispose();
			}

			// The registry ends empty even if a Dispose call left its wrapper in the list.
			s_wrappers.Clear();
		}

		private void ExplorerBuddy_Close()
		{
			Dispose();
		}

		public static void NewMessage(bool bProtected)
		{
			MailItem item = ApplicationWrapper.Current.Outlook.CreateItem(OlItemType.olMailItem);

			// Protection is set before the account lookup. Errors here are not caught and reach
			// the caller.
			var composeSettings = ComposeMessageSettings.GetForItem(item);
			composeSettings.ProtectMessage = bProtected;
			ComposeMessageSettings.SetForItem(item, composeSettings);

            try
            {
                // From version 14, the first account whose delivery store has the same StoreID as
                // the active explorer's current folder becomes the sender. Any failure is logged,
                // and the message opens anyway.
                if (ApplicationWrapper.Current.MajorVersion >= 14)
                {
                    string storeId = ApplicationWrapper.Current.Outlook.ActiveExplorer().CurrentFolder.StoreID;
                    if (!string.IsNullOrEmpty(storeId))
                    {
                        foreach (Account account in ApplicationWrapper.Current.Outlook.Session.Accounts.AsEnumerable())
                        {
                            if (string.Equals(storeId, account.DeliveryStore.StoreID))
                            {
                                item.SendUsingAccount = account;
                                item.Sender = account.CurrentUser.AddressEntry;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex, true);
            }

            item.Display(false);
		}

		private void _explorer_SelectionChange()
		{
			try
			{
				// Selections in the Outbox are ignored and the earlier binding stays. If reading
				// the folder fails, the error is logged and the handler returns without changing
				// any binding.
				if (ApplicationWrapper.Current.IsOutbox(_explorer.CurrentFolder.EntryID))
					return;
			}
			catch (Exception ex)
            {
				ErrorHandling.Log(ex, false);

				return;
			}

			// Unbind previous selection, if any
			if (_selectedTrackerKey != null)
			{
				// Releasing the earlier binding before making a new one keeps at most one tracked
				// item per explorer.
				ReadMailItemEventWrapper.UnbindEvents(_selectedTrackerKey);

				_selectedTrackerKey = null;
			}

			// Bind current selection
			// Unless they have more than one thing selected
			if (_explorer.Selection.Count == 1)
			{
				// And the current selection is a mail item
				MailItem item = _explorer.Selection[1] as MailItem;
				if (item != null)
				{
					// Scanning depends on a per-user setting, but events are bound either way.
					if (Settings.CurrentUser.ScanMailOnSelection)
					{
						PrepareReceivedMessageAction.ProcessMessage(item);
					}
					_selectedTrackerKey = ReadMailItemEventWrapper.BindEvents(item);
				}
			}
		}

		/// <summary>
		/// Named constants for numeric Office command-bar and control IDs.
		/// </summary>
		private static class MsoIds
		{
			public const int StandardCommandBar = 9;
			public const int NewMailPopup = 1874;
			public const int NewMessageButton = 1757;
			public const int NewPostButton = 2687;
			public const int FilePrint = 4;
			public const int FilePrintPreview = 109;
		}
	}
}
