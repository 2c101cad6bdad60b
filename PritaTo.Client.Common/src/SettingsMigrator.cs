/*
 * Runs numbered one-time upgrades of stored settings in order. Each upgrade is marked complete
 * through PritaToSettings only after its method returns, so Migrate can run at every start.
 * Migration 1 turns a registry flag into the large attachment detection mode, and migration 2
 * rewrites the encrypted session as JSON.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Diagnostics;
using PritaTo;
using System.Security.Cryptography;
using PritaTo.Client.Common.Client;
using Newtonsoft.Json;

namespace PritaTo.Client.Common
{
    class SettingsMigrator
    {
        PritaToSettings _settings;

        public SettingsMigrator(PritaToSettings settings)
        {
            _settings = settings;
        }

        public void Migrate()
        {
            if (!_settings.IsMigrationComplete(1))
            {
                DoMigration1();
                _settings.SetMigrationComplete(1);
            }

            if (!_settings.IsMigrationComplete(2))
            {
                DoMigration2_ConvertSessionToJSON();
                _settings.SetMigrationComplete(2);
            }
        }

        private void DoMigration1()
        {
            Trace.WriteLine("Doing settings migration 1...");

            RegistryHive hive;

            if (_settings.IsAllUsers)
                hive = RegistryHive.LocalMachine;
            else
                hive = RegistryHive.CurrentUser;

            // The value is read from the machine hive for all-user installs and from the user hive
            // otherwise. A missing value counts as True and gives Automatic, while a non-boolean
            // string makes bool.Parse throw and leaves migration 1 unmarked.
            if (bool.Parse((string) RegistryHelper.GetValueEitherView(hive, @"Software\PritaTo\OutlookAddin", "OverrideAttachFileButton") ?? "True"))
                _settings.LargeAttachmentDetection = PritaToSettings.LargeAttachmentDetectionMode.Automatic;
            else
                _settings.LargeAttachmentDetection = PritaToSettings.LargeAttachmentDetectionMode.Manual;

            // The old value is deleted once its meaning has been copied into the settings.
            RegistryHelper.DeleteValueInHive(hive, @"Software\PritaTo\OutlookAddin", "OverrideAttachFileButton");
        }

        private void DoMigration2_ConvertSessionToJSON()
        {
            Trace.WriteLine("Doing settings migration 2...");

            // Any failure is only traced, so migration 2 is marked complete even when the session
            // could not be converted; an empty session decodes to zero bytes and is left as it is.
            try
            {
                byte[] encryptedSessionBytes = Convert.FromBase64String(PritaToState.CurrentUser.Session);
                if (encryptedSessionBytes != null && encryptedSessionBytes.Length > 0)
                {
                    byte[] sessionBytes = DPAPI.Decrypt(encryptedSessionBytes, DataProtectionScope.CurrentUser);
                    if (sessionBytes != null)
                    {
                        // The decrypted session is UTF-16 text, and FingerprintBiometrics is
                        // replaced with NotSet before it is deserialized.
                        Account account = StringFormatters.DeserializeDataContract<Account>(Encoding.Unicode.GetString(sessionBytes).Replace("FingerprintBiometrics", "NotSet"), false);
                        string newSession = JsonConvert.SerializeObject(account, JsonWebServiceHelper.SerializerSettings);
                        encryptedSessionBytes = DPAPI.Encrypt(Encoding.Unicode.GetBytes(newSession), DataProtectionScope.CurrentUser);
                        PritaToState.CurrentUser.Session = Convert.ToBase64String(encryptedSessionBytes);
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine("Error while converting session data to JSON: " + ex.ToString());
            }
        }
    }
}
