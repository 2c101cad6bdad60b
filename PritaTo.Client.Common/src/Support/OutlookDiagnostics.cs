/*
 * Reads the Outlook add-in's registry entries under HKEY_CURRENT_USER and writes each value found,
 * each missing key or value, and each mismatch to the log through ErrorHandling.Log.
 * LogOutlookRegistrySettings hands off to LogResiliencyRegistrySettings, which checks in turn the
 * policy AddinList value, the add-in's LoadBehavior, and the Resiliency subkeys
 * DoNotDisableAddinList, NotificationReminderAddinData, DisabledItems and CrashingAddinList. Every
 * key is opened with OpenSubKey without the writable flag, so nothing is changed. The class keeps
 * no fields, so calls share no state and can be repeated in any order.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace PritaTo.Client.Common.Support
{
    /// <summary>
    /// Read-only dump of the add-in's Outlook registry settings to the log; every mismatch is only
    /// a warning.
    /// </summary>
    class OutlookDiagnostics
    {
        /// <summary>
        /// One try covers every check, so the first exception ends the dump and the remaining keys
        /// are not logged.
        /// </summary>
        public void LogResiliencyRegistrySettings()
        {
            try
            {
                // OpenSubKey returns null for a missing key instead of throwing, and the null
                // check below relies on that to log "not found" and carry on to the next key.
                RegistryKey oKeyAddins1 =
                    Registry.CurrentUser.OpenSubKey(
                        @"SOFTWARE\Policies\Microsoft\Office\16.0\Outlook\Resiliency\AddinList");

                if (oKeyAddins1 == null)
                {
                    WriteLog(
                        "[HKEY_CURRENT_USER\\SOFTWARE\\Policies\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\AddinList] not found...");
                }
                else
                {
                    // The null-conditional turns a missing value into null, so this read logs "not
                    // found" and continues, unlike the DoNotDisableAddinList read further down. A
                    // DWORD comes back as an int, so a stored 1 prints as "1".
                    var addinListValue = oKeyAddins1.GetValue("PritaTo.OutlookAddin.Connect")?.ToString();

                    if (addinListValue == null)
                    {
                        WriteLog(
                            "[HKEY_CURRENT_USER\\SOFTWARE\\Policies\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\AddinList] PritaTo.OutlookAddin.Connect not found...");
                    }
                    else
                    {
                        WriteLog(
                            "[HKEY_CURRENT_USER\\SOFTWARE\\Policies\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\AddinList] PritaTo.OutlookAddin.Connect:" +
                            addinListValue);
                        // Both the plain and the zero-padded spellings of 1 are accepted, since
                        // the value may be stored as a number or as text.
                        if (addinListValue != "00000001" && addinListValue != "1")
                        {
                            WriteLog("WARNING: Expected Value = 00000001 Current Value = " + addinListValue);
                        }
                    }
                }

                // The null-conditional is needed because the key is still null on the not-found
                // path.
                oKeyAddins1?.Close();

                RegistryKey oKeyAddins2 =
                    Registry.CurrentUser.OpenSubKey(
                        @"SOFTWARE\Microsoft\Office\Outlook\Addins\PritaTo.OutlookAddin.Connect");
                
                // This key has no Office version segment in its path, so it is checked the same
                // way whatever the installed Office version.
                if (oKeyAddins2 == null)
                {
                    WriteLog(
                        "[HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Office\\Outlook\\Addins\\PritaTo.OutlookAddin.Connect] not found...");
                }
                else
                {
                    // A missing LoadBehavior likewise becomes null here and is logged instead of
                    // thrown.
                    var loadBehavior = oKeyAddins2.GetValue("LoadBehavior")?.ToString();

                    if (loadBehavior == null)
                    {
                        WriteLog(
                            "[HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Office\\Outlook\\Addins\\PritaTo.OutlookAddin.Connect] LoadBehavior not found...");
                    }
                    else
                    {
                        WriteLog(
                            "[HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Office\\Outlook\\Addins\\PritaTo.OutlookAddin.Connect] LoadBehavior:" +
                            loadBehavior);
                        // Here only the exact string "00000003" passes, so a DWORD 3, which
                        // ToString renders as "3", is still warned about.
                        if (loadBehavior != "00000003")
                        {
                            WriteLog("WARNING: Expected Value=00000003 Current Value=" + loadBehavior);
                        }
                    }
                }

                oKeyAddins2?.Close();

                // The Resiliency key stays open while its subkeys are read, because they are
                // opened relative to it. It is closed only after the last of them.
                RegistryKey oKeyResiliency =
                    Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Office\16.0\Outlook\Resiliency");

                if (oKeyResiliency == null)
                {
                    WriteLog(
                        "[HKEY_CURRENT_USER\\Software\\Policies\\Microsoft\\Office\\16.0\\Outlook\\Resiliency] not found...");
                }
                else
                {
                    RegistryKey oKeyResiliency1 = oKeyResiliency.OpenSubKey(@"DoNotDisableAddinList");
                    // When DoNotDisableAddinList is missing, the NotificationReminderAddinData,
                    // DisabledItems and CrashingAddinList checks are skipped too, because they sit
                    // inside this else branch.
                    if (oKeyResiliency1 == null)
                    {
                        WriteLog(
                            "[HKEY_CURRENT_USER\\Software\\Policies\\Microsoft\\Office\\16.0\\Outlook\\Resiliency] not found...");
                    }
                    else
                    {
                        // A missing value returns null, and ToString then throws into the outer
                        // catch.
                        var doNotDisableValue = oKeyResiliency1.GetValue("PritaTo.OutlookAddin.Connect").ToString();
                        WriteLog(
                            "[HKEY_CURRENT_USER\\Software\\Policies\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\AddinList]\"PritaTo.OutlookAddin.Connect\" = dword:" +
                            doNotDisableValue);

                        // The same two spellings of 1 are accepted here as for the policy
                        // AddinList value.
                        if (doNotDisableValue != "1" && doNotDisableValue != "00000001")
                        {
                            WriteLog("WARNING: Expected Value=00000001 Current Value=" + doNotDisableValue);
                        }

                        oKeyResiliency1.Close();

                        // This subkey is opened only after DoNotDisableAddinList has been read and
                        // closed. An exception in that earlier read leaves this check and the ones
                        // after it unlogged.
                        RegistryKey oKeyResiliency2 =
                            oKeyResiliency.OpenSubKey(@"NotificationReminderAddinData");

                        if (oKeyResiliency2 == null)
                        {
                            WriteLog(
                                "[HKEY_CURRENT_USER\\Software\\Policies\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\NotificationReminderAddinData] not found...");
                        }
                        else
                        {
                            // A missing dtype value also makes ToString throw. The dump then ends
                            // before anything from this key is logged, since both reads come
                            // before the first WriteLog below.
                            var reminderDtype =
                                oKeyResiliency2.GetValue("PritaTo.OutlookAddin.Connect\\dtype").ToString();
                            // The cast requires a DWORD. A missing value or a different value type
                            // throws and ends the dump.
                            var reminderValue = (int)oKeyResiliency2.GetValue("PritaTo.OutlookAddin.Connect");
                            // Formats as eight lowercase hex digits, so 255 becomes "000000ff", to
                            // match the expected string below.
                            string reminderHex = reminderValue.ToString("x8");

                            WriteLog(
                                "[HKEY_CURRENT_USER\\Software\\Policies\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\NotificationReminderAddinData]\"PritaTo.OutlookAddin.Connect\\dtype\" = dword:" +
                                reminderDtype);

                            WriteLog(
                                "[HKEY_CURRENT_USER\\Software\\Policies\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\NotificationReminderAddinData]\"PritaTo.OutlookAddin.Connect\" = dword:" +
                                reminderHex);

                            // "0" is how a DWORD zero renders through ToString, while "00000000"
                            // allows for the value being stored as text.
                            if (reminderDtype != "0" && reminderDtype != "00000000")
                            {
                                WriteLog("WARNING: Expected Value=00000000 Current Value=" + reminderDtype);
                            }

                            // The expected string is compared in the eight-digit lowercase hex
                            // form built above. On a mismatch, the decimal value is added in
                            // brackets so both renderings appear in the log.
                            if (reminderHex != "967a844d")
                            {
                                WriteLog("WARNING: Expected Value=967a844d Current Value=" + reminderHex + "[" +
                                         reminderValue.ToString() + "]");
                            }

                            oKeyResiliency2.Close();
                        }

                        RegistryKey oKeyResiliency3 =
                            oKeyResiliency.OpenSubKey(@"DisabledItems");

                        if (oKeyResiliency3 == null)
                        {
                            WriteLog(
                                "[HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\DisabledItems] not found...");
                        }
                        else
                        {
                            WriteLog(
                                "[HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\DisabledItems]");
                            // GetValueNames counts only values directly on this key. Entries
                            // stored as subkeys are not included in the count.
                            var disabledItemsCount = oKeyResiliency3.GetValueNames().Count();
                            // Both branches warn, so every DisabledItems count is logged as a
                            // warning.
                            if (disabledItemsCount > 0)
                            {
                                WriteLog("WARNING: " + disabledItemsCount +
                                         " disabled items in the disabled items list.");
                            }
                            else
                            {
                                WriteLog(
                                    "WARNING: There are no items in the disabled items list.");
                            }

                            oKeyResiliency3.Close();
                        }

                        RegistryKey oKeyResiliency4 =
                            oKeyResiliency.OpenSubKey(@"CrashingAddinList");

                        if (oKeyResiliency4 == null)
                        {
                            WriteLog(
                                "[HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\CrashingAddinList] not found...");
                        }
                        else
                        {
                            WriteLog(
                                "[HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\CrashingAddinList]");
                            // As with DisabledItems, only value names are counted. The warning's
                            // wording speaks of the disabled items list, but this count comes from
                            // CrashingAddinList.
                            var crashItemsCount = oKeyResiliency4.GetValueNames().Count();
                            if (crashItemsCount > 0)
                            {
                                WriteLog("WARNING: " + crashItemsCount +
                                         " crash items in the disabled items list.");
                            }
                            else
                            {
                                WriteLog(
                                    "WARNING: There are no items in the crash items list.");
                            }

                            oKeyResiliency4.Close();
                        }
                    }

                    // The parent is closed only after every subkey check nested under it has
                    // finished.
                    oKeyResiliency.Close();
                }
            }
            catch (Exception ex)
            {
                // Concatenating the exception calls its ToString, so the log gets the type,
                // message and stack trace rather than only the message.
                WriteLog("Exception: " + ex);
            }
        }

        /// <summary>
        /// Every line of the dump goes through this one helper, so changing the log target or the
        /// flag passed to ErrorHandling.Log changes all of it at once.
        /// </summary>
        private static void WriteLog(string text)
        {
            ErrorHandling.Log(text, true);
        }

        /// <summary>
        /// The public entry point. It currently covers only the resiliency settings.
        /// </summary>
        public void LogOutlookRegistrySettings()
        {
            // Runs the dump synchronously on the caller's thread. Exceptions from the registry
            // reads are caught inside, so a failed read only shortens the log.
            LogResiliencyRegistrySettings();
        }
    }
}
