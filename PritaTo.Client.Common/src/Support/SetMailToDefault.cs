using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PritaTo.Client.Common.Support
{
    /// <summary>
    /// Registers the Windows client as the current user's mailto: handler, so a mailto: link starts
    /// it with the link as its argument, and checks whether it still is.
    /// </summary>
    public static class SetMailToDefault
    {
        private const string MailtoKeyName = @"Software\Classes\mailto";
        private const string CommandKeyName = @"shell\open\command";

        /// <summary>
        /// A null path means the installed Windows client (WinClientPath), or this program when that
        /// is not set. Failures are only traced, like the other default-program settings.
        /// </summary>
        public static void SetMailtoAsDefault(string exePath)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(MailtoKeyName))
                {
                    key.SetValue("", "URL:MailTo Protocol");
                    key.SetValue("URL Protocol", "");
                    using (var commandKey = key.CreateSubKey(CommandKeyName))
                    {
                        commandKey.SetValue("", GetCommand(exePath));
                    }
                }
                Trace.WriteLine("HKey Current User mailto: handler set to " + GetCommand(exePath));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error setting the mailto: handler for the current user.");
                Trace.WriteLine(ex.ToString());
            }
        }

        public static bool IsCurrentSetAsDefaultMailto()
        {
            using (var commandKey = Registry.CurrentUser.OpenSubKey(MailtoKeyName + @"\" + CommandKeyName))
            {
                return commandKey != null
                    && string.Equals(commandKey.GetValue("") as string, GetCommand(null), StringComparison.OrdinalIgnoreCase);
            }
        }

        private static string GetCommand(string exePath)
        {
            if (string.IsNullOrEmpty(exePath))
            {
                exePath = PritaToSettings.CurrentUser.WinClientPath;
            }
            if (string.IsNullOrEmpty(exePath))
            {
                exePath = Application.ExecutablePath;
            }
            return "\"" + exePath + "\" \"%1\"";
        }
    }
}
