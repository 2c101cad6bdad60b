using System;
using Microsoft.Win32;    // Registry

namespace PritaTo.Client.Common
{
	public class AccountMapper
	{
		/// <summary>
		/// Registry key holding the account mappings
		/// </summary>
		private const string REGISTRY_KEY = @"Software\PritaTo\OutlookAddin\AccountMappings";


		/// <summary>
		/// Maps an Outlook Account to a PritaTo Username for purposes of authentication.
		/// </summary>
        public String GetUsernameForOutlookAccount(String outlookEmailAddress)
		{
            // Reads the CurrentUser hive through GetValueEitherView, looking up by the Outlook
            // email address as value name.
            String username = (string)RegistryHelper.GetValueEitherView(RegistryHive.CurrentUser, REGISTRY_KEY, outlookEmailAddress);

			if (String.IsNullOrEmpty(username))
			{
				// With no mapping, the email address itself is the username.
				return outlookEmailAddress;     // Returning the email address as the username as a default
			}

			return username;
		}

		/// <summary>
		/// Saves the outlook account email address to the PritaTo username mapping
		/// </summary>
        public void SaveUsernameForOutlookAccount(String outlookEmailAddress, String username)
		{
			RegistryHelper.SetValue(RegistryHive.CurrentUser, REGISTRY_KEY, outlookEmailAddress, username);
		}

		/// <summary>
		/// Resets the known Account Mappings
		/// </summary>
		public void ClearMappings()
		{
			// Deletes the whole key, removing every mapping at once.
			RegistryHelper.DeleteKey(RegistryHive.CurrentUser, REGISTRY_KEY);
		}
	}
}
