/*
 * Builds a top-level menu popup on an Outlook command bar, containing an Account submenu (sign
 * out, edit profile) plus sign-in and options items, and keeps its captions and visibility in step
 * with the current account. Create adds every control through the shared CommandBarWrapper under a
 * fixed tag and then calls Invalidate. Invalidate finds the controls again by those tags, so it
 * can be rerun later on a bar that already exists. Each click handler runs its work through
 * ProcessMessagesForm.InvokeIfRequired rather than directly in the command bar callback.
 */
using System;
using Microsoft.Office.Core;

namespace PritaTo.OutlookAddin
{
	class PritaToCommandBarPopup : IDisposable
	{
		/// <summary>
		/// Shared wrapper handed in by the owner; this class uses it but does not own it, which is
		/// why Dispose only drops the reference.
		/// </summary>
		private CommandBarWrapper _commandBarWrapper;

		public PritaToCommandBarPopup(CommandBarWrapper commandBarWrapper)
		{
			_commandBarWrapper = commandBarWrapper;
		}

		/// <summary>
		/// The before value is passed straight to CreateControl for the top-level popup only; the
		/// child items are added with a null position.
		/// </summary>
		public void Create(CommandBar menuBar, int before)
		{
			CommandBarControls controls = menuBar.Controls;

			// The leading "&" makes the first letter of the short product name the popup's
			// keyboard accelerator.
			CommandBarPopup menuPritaTo = (CommandBarPopup) _commandBarWrapper.CreateControl(menuBar, MsoControlType.msoControlPopup, "PT_MENU", before, "&" + Client.Common.Branding.Current.ProductNameShort, MsoButtonStyle.msoButtonCaption, false, null, null, null);
			
			// The "Account" caption lasts only until Invalidate runs, which replaces it with the
			// signed-in email address or hides the whole submenu.
			CommandBarPopup menuAccount = (CommandBarPopup) _commandBarWrapper.CreateControlOnPopup(menuBar, menuPritaTo, MsoControlType.msoControlPopup, "PT_MENU_ACCOUNT", null,  "Account", MsoButtonStyle.msoButtonCaption, false, null, null, null);
			_commandBarWrapper.CreateControlOnPopup(menuBar, menuAccount, MsoControlType.msoControlButton, "PT_MENU_ACCOUNT_SIGNOUT", null,  "Sign &out", MsoButtonStyle.msoButtonCaption, false, null, SignOut_Click, null);
			_commandBarWrapper.CreateControlOnPopup(menuBar, menuAccount, MsoControlType.msoControlButton, "PT_MENU_ACCOUNT_EDITPROFILE", null,  "Change my &password or Edit my profile...", MsoButtonStyle.msoButtonCaption, false, null, EditProfile_Click, null);
			
			// This caption is also overwritten by Invalidate, which picks the text according to
			// whether an account is signed in.
			_commandBarWrapper.CreateControlOnPopup(menuBar, menuPritaTo, MsoControlType.msoControlButton, "PT_MENU_SIGN_IN", null,  "Sign in", MsoButtonStyle.msoButtonCaption, false, null, SignIn_Click, null);
			_commandBarWrapper.CreateControlOnPopup(menuBar, menuPritaTo, MsoControlType.msoControlButton, "PT_MENU_OPTIONS", null,  "Options...", MsoButtonStyle.msoButtonCaption, false, null, Options_Click, null);

			// Without this call the new menu would show its creation captions and a visible
			// Account submenu regardless of the real sign-in state.
			Invalidate(menuBar);
		}

		/// <summary>
		/// A control that cannot be found is logged rather than thrown, so a missing Account popup
		/// still lets the sign-in item be updated.
		/// </summary>
		public void Invalidate(CommandBar menuBar)
		{
			Client.Common.Account account = Client.Common.Account.Current;

			//Invalidate account menu
			CommandBarPopup menuAccount = _commandBarWrapper.FindControl<CommandBarPopup>(menuBar, "PT_MENU_ACCOUNT");
			if (menuAccount != null)
			{
				if (account.IsSignedIn)
				{
					menuAccount.Visible = true;
					menuAccount.Caption = account.EmailAddress;
				}
				else
					menuAccount.Visible = false;
			}
			else
				Client.Common.ErrorHandling.Log("Couldn't find PT_MENU_ACCOUNT.", true);

			//Invalidate sign in menu
			CommandBarButton menuSignIn = _commandBarWrapper.FindControl<CommandBarButton>(menuBar, "PT_MENU_SIGN_IN");
			if (menuSignIn != null)
			{
				menuSignIn.Caption = account.IsSignedIn ? "&Sign into a different account..." : "&Sign in...";
			}
			else
				Client.Common.ErrorHandling.Log("Couldn't find PT_MENU_SIGN_IN.", true);
		}

		/// <summary>
		/// The dialog is shown only if the status refresh reports a change and the account is now
		/// signed in. Otherwise a signed-in user is forced through an explicit login with an empty
		/// username, to switch accounts, and a signed-out user gets the last used username
		/// prefilled.
		/// </summary>
		void SignIn_Click()
		{
			ApplicationWrapper.Current.ProcessMessagesForm.InvokeIfRequired(delegate
			{
				if (ApplicationWrapper.Current.RefreshSignInStatusIfChanged() && Client.Common.Account.Current.IsSignedIn)
				{
					System.Windows.Forms.MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window, "You are already signed in as " + Client.Common.Account.Current.EmailAddress + ".", Client.Common.Branding.Current.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
					return;
				}

				Client.Common.LoginManager loginManager = new Client.Common.LoginManager(ApplicationWrapper.Current.ActiveWin32Window, ApplicationWrapper.Current.SynchronizeInvoke, false);
				// Forwarding the event lets ApplicationWrapper refresh the rest of the add-in once
				// the login completes.
				loginManager.SignInStatusChanged += new Client.Common.SignInStatusChangedEventHandler(loginManager_SignInStatusChanged);
				string username;
				if (Client.Common.Account.Current.IsSignedIn)
				{ //Re-prompt, forcing username/password
					loginManager.UseExplicitLogin = true;
					username = "";
				}
				else
				{ //Try to use saved credentials
					username = Client.Common.Account.LastUsedUsername;
				}
				loginManager.DoSignIn(username, false, null); //Sign on to PT
			});
		}

		private void loginManager_SignInStatusChanged(object sender, EventArgs e)
		{
			ApplicationWrapper.Current.SignInStatusChanged();
		}

		void SignOut_Click()
		{
			ApplicationWrapper.Current.ProcessMessagesForm.InvokeIfRequired(delegate
			{
				// The session is cleared before notifying, so listeners already see the signed-out
				// state.
				Client.Common.Account.ClearSession();
				ApplicationWrapper.Current.SignInStatusChanged();
			});
		}

		void EditProfile_Click()
		{
			ApplicationWrapper.Current.ProcessMessagesForm.InvokeIfRequired(delegate
			{
				Client.Common.WebSiteIntegration.ShowEditProfile(ApplicationWrapper.Current.ActiveWin32Window);
			});
		}

		void Options_Click()
		{
			ApplicationWrapper.Current.ProcessMessagesForm.InvokeIfRequired(delegate
			{
				ExplorerWrapper.ShowOptions();
			});
		}

		public void Dispose()
		{
			_commandBarWrapper = null; //Don't dispose this, just release reference
		}
	}
}
