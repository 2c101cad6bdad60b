/*
 * Writes this client's name as the default value under Software\Clients\Mail so Windows treats it
 * as the MAPI mail handler, and reads that value back to decide whether it must be set again. The
 * two Get methods sort the HKCU and HKLM values into NotSet, PritaTo, Other or Error, and
 * NeedResetMapiDefaultForCurrentUser combines the two results. SetAsDefautlMailWithProgress shows
 * a PleaseWaitForm whose DoWork handler writes the HKCU value, calls SetMailToDefault, and waits
 * up to two seconds for each change to show. On first run the handler also turns off Outlook's
 * default-client check. Every method here that touches the registry catches its exceptions and
 * writes them to Trace.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.UI;

namespace PritaTo.Client.Common.Support
{
    public class DefaultMailAppHelper
    {
        /// <summary>
        /// Writes this client's name into both HKCU and HKLM and logs each value before and after
        /// the write. HKCU is handled first, so if the HKLM key is absent or can't be opened for
        /// writing, the exception is only logged and the HKCU change stays.
        /// </summary>
        public static void ShowWindowsDefaultPrograms()
        {
            try
            {
                // A profile that has never had a mail client set gets the key created, and a
                // missing default value reads as empty.
                var hkcuKey = Registry.CurrentUser.CreateSubKey(@"Software\Clients\Mail");
                // Convert.ToString turns a null value into an empty string, so this first read of
                // a fresh key does not throw, unlike the ToString reads after it.
                var hkcuVal = Convert.ToString(hkcuKey.GetValue(null));
                Trace.WriteLine("HKey Current User Default Mail Client Registry Entry = " + hkcuVal);

                hkcuKey.SetValue(null, "PritaTo");
                Trace.WriteLine("HKey Current User Default Mail Client Registry Entry set to PritaTo");

                hkcuVal = hkcuKey.GetValue(null).ToString();
                Trace.WriteLine("HKey Current User Default Mail Client Registry Entry = " + hkcuVal);

                hkcuKey.Close();

                // Opened writable so the same handle can be set below; unlike HKCU this key is not
                // created, so a machine without it is left unchanged.
                var hklmKey = Registry.LocalMachine.OpenSubKey(@"Software\Clients\Mail", true);
                var hklmVal = hklmKey.GetValue(null).ToString();
                Trace.WriteLine("HKey Local Machine Default Mail Client Registry Entry = " + hklmVal);

                hklmKey.SetValue(null, "PritaTo");
                Trace.WriteLine("HKey Local Machine Default Mail Client Registry Entry set to PritaTo");

                hklmVal = hklmKey.GetValue(null).ToString();
                Trace.WriteLine("HKey Local Machine Default Mail Client Registry Entry = " + hklmVal);

                hklmKey.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Packs the form and the three option flags into the single DoWork argument; the struct is
        /// copied on unboxing, but Form is a reference, so Message updates reach the shown form.
        /// </summary>
        private struct ShowWaitArguments
        {
            public PleaseWaitForm Form;
            public bool setMapiDefault;
            public bool setMailtoDefault;
            public bool isFirstRunOutlookSettings;
        }

        public bool IsCurrentMapiDefault()
        {
            return PritaToSettings.CurrentUser.IsSetAsDefaultMapiProvider;
        }

        /// <summary>
        /// Maps the HKCU default mail client to NotSet, PritaTo or Other. A missing key or value
        /// throws inside the try, so it comes back as Error, not NotSet.
        /// </summary>
        public DefaultMapiProvider GetHKCUDefaultMailClient()
        {
            try
            {
                var hkcuKey = Registry.CurrentUser.OpenSubKey(@"Software\Clients\Mail");
                var hkcuVal = hkcuKey.GetValue(null).ToString();
                hkcuKey.Close();
                Trace.WriteLine("HKey Current User Default Mail Client Registry Entry = " + hkcuVal);

                // Example: "PritaTo" gives PritaTo, an empty default value gives NotSet, and any
                // other name gives Other; the == comparison is case-sensitive.
                if (string.IsNullOrEmpty(hkcuVal))
                    return DefaultMapiProvider.NotSet;
                if (hkcuVal == "PritaTo")
                    return DefaultMapiProvider.PritaTo;

                return DefaultMapiProvider.Other;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error retrieving the Default Mapi Provider for the current user.");
                Trace.WriteLine(ex.ToString());
                return DefaultMapiProvider.Error;
            }
        }

        /// <summary>
        /// Same classification as the HKCU reader, but for the machine-wide key opened read-only.
        /// </summary>
        public DefaultMapiProvider GetHKLMDefaultMailClient()
        {
            try
            {
                var hklmKey = Registry.LocalMachine.OpenSubKey(@"Software\Clients\Mail");
                var hklmVal = hklmKey.GetValue(null).ToString();
                hklmKey.Close();
                Trace.WriteLine("HKey Local Machine Default Mail Client Registry Entry = " + hklmVal);

                if (string.IsNullOrEmpty(hklmVal))
                    return DefaultMapiProvider.NotSet;
                if (hklmVal == "PritaTo")
                    return DefaultMapiProvider.PritaTo;

                return DefaultMapiProvider.Other;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error retrieving the Default Mapi Provider for the local machine key.");
                Trace.WriteLine(ex.ToString());
                return DefaultMapiProvider.Error;
            }
        }

        /// <summary>
        /// True when HKCU does not already resolve to this client. An unset HKCU falls through to
        /// HKLM, so a machine-wide PritaTo default is enough. An Error from either read also
        /// returns true, because it is neither PritaTo nor NotSet.
        /// </summary>
        public static bool NeedResetMapiDefaultForCurrentUser()
        {
            try
            {
                DefaultMailAppHelper h = new DefaultMailAppHelper();
                DefaultMapiProvider hkcu = h.GetHKCUDefaultMailClient();
                DefaultMapiProvider hklm = h.GetHKLMDefaultMailClient();

                // Worked cases: HKCU PritaTo gives false whatever HKLM holds; HKCU NotSet with
                // HKLM PritaTo gives false; HKCU NotSet with HKLM Other, or HKCU Other with HKLM
                // PritaTo, gives true.
                if (hkcu == DefaultMapiProvider.PritaTo)
                    return false;

                if (hkcu == DefaultMapiProvider.NotSet)
                    if (hklm == DefaultMapiProvider.PritaTo)
                        return false;

                return true;
            }
            catch (Exception ex)
            {
                // Both readers catch their own errors, so this branch only covers failures outside
                // them; it answers false, so no reset is requested.
                Trace.WriteLine("Error retrieving the Default Mapi Provider for the current user and/or local machine.");
                Trace.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Creates the HKCU key if it is missing and stores the name under the empty value name,
        /// which the registry treats as the key's default value, the same slot the readers query
        /// with null. Only HKCU is written here.
        /// </summary>
        public static void SetAsMapiDefaultForCurrentUser()
        {
            try
            {
                var key = Registry.CurrentUser.CreateSubKey(@"Software\Clients\Mail");
                // CreateSubKey can return null instead of throwing when it fails, and that case is
                // logged as a permissions problem.
                if (key != null)
                {
                    key.SetValue("", "PritaTo");
                }
                else
                {
                    Trace.WriteLine("Error: User does not have permissions to create Registry key to set the Default Mapi Provider for the current user.");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error setting the Default Mapi Provider for the current user.");
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Builds the wait form, gives it the options and the DoWork handler, and blocks in the
        /// modal ShowDialog. The handler casts e.Argument back to ShowWaitArguments, so Argument
        /// must hold that struct. After the dialog closes only the MAPI setting is checked, and a
        /// false result is only logged; nothing is returned to the caller.
        /// </summary>
        public static void SetAsDefautlMailWithProgress(bool setAsDefaultMapi = true, bool setAsDefaultMailto = true, bool isFirstRun = false)
        {
            var frm = new PleaseWaitForm();
            frm.Message = "Set As Default...";
            frm.StartPosition = FormStartPosition.CenterScreen;
            frm.CenterOnScreen();

            var passData = new ShowWaitArguments
            {
                Form = frm,
                setMapiDefault = setAsDefaultMapi,
                setMailtoDefault = setAsDefaultMailto,
                isFirstRunOutlookSettings = isFirstRun
            };


            frm.Argument = passData;

            frm.DoWork += SetAsDefaultForm_DoWork;
            frm.ShowDialog();


            frm.Message = "Set As Default...";

            if (PritaToSettings.CurrentUser.IsSetAsDefaultMapiProvider == false)
            {
                Trace.WriteLine("Can not write Default Mapi Provider Registry Setting");
            }
        }

        private static void SetAsDefaultForm_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            var passedData = (ShowWaitArguments)e.Argument;

            passedData.Form.Message = "Update Settings...";

            // Each step restarts the stopwatch before its write, so the two-second limit includes
            // the write itself. A value that never appears costs about four 500 ms sleeps; then
            // the loop gives up without an error and the next step runs.
            if (passedData.setMapiDefault)
            {
                sw.Restart();
                passedData.Form.Message = "Set As Default Mapi Provider...";
                SetAsMapiDefaultForCurrentUser();

                while (PritaToSettings.CurrentUser.IsSetAsDefaultMapiProvider == false && sw.ElapsedMilliseconds < 2000)
                {
                    Thread.Sleep(500);
                }
            }

            if (passedData.setMailtoDefault)
            {
                sw.Restart();
                passedData.Form.Message = "Set As Default Mail Program...";
                SetMailToDefault.SetMailtoAsDefault(null);

                while (SetMailToDefault.IsCurrentSetAsDefaultMailto() == false && sw.ElapsedMilliseconds < 2000)
                {
                    Thread.Sleep(500);
                }
            }

            if(passedData.isFirstRunOutlookSettings)
            {
                passedData.Form.Message = "Adjust Outlook settings...";
                SetOutlookToNotPromptUser();
            }
            passedData.Form.Message = "Finished";
            sw.Stop();
        }

        /// <summary>
        /// Sets Check Default Client to DWORD 0 under Outlook's General options for each of four
        /// Office version keys, creating the keys if they are missing. All four writes share one
        /// try, so an exception at one version skips the versions after it.
        /// </summary>
        public static void SetOutlookToNotPromptUser()
        {
            try
            {
                Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\12.0\Outlook\Options");
                var oKeyGeneral1 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\12.0\Outlook\Options\General");
                oKeyGeneral1.SetValue("Check Default Client", 0, RegistryValueKind.DWord);

                Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\14.0\Outlook\Options");
                var oKeyGeneral2 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\14.0\Outlook\Options\General");
                oKeyGeneral2.SetValue("Check Default Client", 0, RegistryValueKind.DWord);

                Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\15.0\Outlook\Options");
                var oKeyGeneral3 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\15.0\Outlook\Options\General");
                oKeyGeneral3.SetValue("Check Default Client", 0, RegistryValueKind.DWord);

                Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Outlook\Options");
                var oKeyGeneral4 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Outlook\Options\General");
                oKeyGeneral4.SetValue("Check Default Client", 0, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error setting Outlook to not prompt user to set as Mapi Provider.");
                Trace.WriteLine(ex.ToString());
            }
        }
    }
}
