/*
 * Each setting property is a thin wrapper over the generic Get, which looks up the named value in
 * the instance's hive and then in the machine hive. It passes whatever it finds to Read, which
 * converts it through StringFormatters and returns the caller's default if anything throws. Set
 * writes only to the instance's own hive. The one public instance comes from CurrentUser, whose
 * lazy initializer runs SettingsMigrator before any caller can read a value. The derived
 * protection flags combine a mode with MessageProtectedRequired, so that flag overrides the mode.
 * PritaToState reuses the static Get overload to read its own subkey.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Per-user settings kept in the registry under Software\PritaTo\OutlookAddin. Every property
    /// reads the registry on each access, because the installer and the other PritaTo processes
    /// write the same values; a value missing from the user's key falls back to the machine key,
    /// then to the default.
    /// </summary>
    public class PritaToSettings
    {
        /// <summary>
        /// PritaToState builds its State subkey from this name, so changing it moves both sets of
        /// values.
        /// </summary>
        public const string KeyName = @"Software\PritaTo\OutlookAddin";
        /// <summary>
        /// Returned both when WebServiceUrl is absent and when the stored value is not a
        /// well-formed absolute URI.
        /// </summary>
        private const string DefaultWebServiceUrl = "https://ws.securemail.example";

        /// <summary>
        /// Stored values are read back into these enum types through StringFormatters, so renaming
        /// or reordering members may change what existing registry values mean.
        /// </summary>
        public enum NewMessageDefaultMode { True, False, Required }
        public enum ThirdPartyDefaultMode { True, False, Required }
        public enum LargeAttachmentDetectionMode { Automatic, Manual, Disabled, AlwaysBySize }
        public enum SentItemMode { Automatic, SaveInSentFolder, SendToInbox }
        public enum IncomingScanMode { Auto, Disable, Enabled }

        /// <summary>
        /// Lazy runs this initializer once, so migration finishes before the first caller gets the
        /// instance. Every later caller receives the same object.
        /// </summary>
        private static readonly Lazy<PritaToSettings> _currentUser = new Lazy<PritaToSettings>(() =>
        {
            var settings = new PritaToSettings(RegistryHive.CurrentUser);
            try
            {
                new SettingsMigrator(settings).Migrate();
            }
            catch (Exception ex)
            {
                // A failed migration is only traced, and the settings are still returned. The Lazy
                // caches that result, so migration is not retried in this process and unmigrated
                // values or defaults are read instead.
                System.Diagnostics.Trace.WriteLine("Settings migration failed: " + ex);
            }
            return settings;
        });

        /// <summary>
        /// Get reads this hive first and Set writes only to it; CurrentUser is the only instance
        /// created.
        /// </summary>
        private readonly RegistryHive _hive;

        private PritaToSettings(RegistryHive hive)
        {
            _hive = hive;
        }

        public static PritaToSettings CurrentUser
        {
            get { return _currentUser.Value; }
        }

        /// <summary>
        /// True when PritaTo is installed for all users; legacy values then live in the machine hive.
        /// </summary>
        public bool IsAllUsers
        {
            get { return AutoUpdate.InstallationDetails.Current.Scope == AutoUpdate.InstallScope.AllUsers; }
        }

        /// <summary>
        /// Each migration step has its own flag value, e.g. migration 3 uses "MigrationComplete3".
        /// A missing or unreadable value counts as not complete.
        /// </summary>
        public bool IsMigrationComplete(int migration)
        {
            return Get("MigrationComplete" + migration, false);
        }

        public void SetMigrationComplete(int migration)
        {
            Set("MigrationComplete" + migration, true);
        }

        public string WebServiceUrl
        {
            get
            {
                var url = Get("WebServiceUrl", DefaultWebServiceUrl);
                // Example: a stored absolute URI ending in '/' is returned without the slash,
                // while a relative value such as "abc" yields the default.
                return Uri.IsWellFormedUriString(url, UriKind.Absolute) ? url.TrimEnd('/') : DefaultWebServiceUrl;
            }
            // The Uri constructor throws on a null, relative or malformed value, so nothing is
            // written in those cases. A trailing slash is trimmed, matching what the getter
            // returns.
            set { Set("WebServiceUrl", new Uri(value, UriKind.Absolute).OriginalString.TrimEnd('/')); }
        }

        public string WinClientPath
        {
            get { return Get("WinClientPath", ""); }
            set { Set("WinClientPath", value); }
        }

        public bool SyncWithWinClient
        {
            get { return Get("SyncWithWinClient", false); }
            set { Set("SyncWithWinClient", value); }
        }

        public bool AdvancedLogging
        {
            get { return Get("AdvancedLogging", false); }
            set { Set("AdvancedLogging", value); }
        }

        public bool MapiLogging
        {
            get { return Get("MapiLogging", false); }
            set { Set("MapiLogging", value); }
        }

        public bool ReportErrors
        {
            get { return Get("ReportErrors", false); }
            set { Set("ReportErrors", value); }
        }

        public TimeSpan CheckForUpdateInterval
        {
            // Read-only here; it is one day when the value is absent or cannot be converted.
            get { return Get("CheckForUpdateInterval", TimeSpan.FromDays(1)); }
        }

        /// <summary>
        /// Written by the installer; null until it has decided.
        /// </summary>
        public bool IsSetAsDefaultOnFirstRunNull
        {
            // This uses a null default rather than false, so an absent value is not folded into
            // false the way SetAsDefaultOnFirstRun folds it.
            get { return Get<string>("SetAsDefaultOnFirstRun", null) == null; }
        }

        public bool SetAsDefaultOnFirstRun
        {
            get { return Get("SetAsDefaultOnFirstRun", false); }
        }

        /// <summary>
        /// Whether the current user's default mail client is PritaTo.
        /// </summary>
        public bool IsSetAsDefaultMapiProvider
        {
            get
            {
                // This reads HKCU directly rather than _hive and has no machine fallback. It
                // compares the key's default value with "PritaTo" case-sensitively, so a missing
                // key or value gives false.
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Clients\Mail"))
                {
                    return key != null && "PritaTo".Equals(key.GetValue(null));
                }
            }
        }

        public bool MessageProtectedRequired
        {
            get { return Get("MessageProtectedRequired", false); }
            set { Set("MessageProtectedRequired", value); }
        }

        public NewMessageDefaultMode ProtectNewMailDefaultSetting
        {
            get { return Get("ProtectNewMailDefaultSetting", NewMessageDefaultMode.True); }
            set { Set("ProtectNewMailDefaultSetting", value); }
        }

        public bool ProtectNewMail
        {
            // Example: mode False with MessageProtectedRequired set still gives true; only False
            // with the flag clear gives false.
            get { return ProtectNewMailDefaultSetting != NewMessageDefaultMode.False || MessageProtectedRequired; }
        }

        public bool NewMessageProtectionRequired
        {
            // Mode True alone turns protection on by default but leaves it optional; only Required
            // or the flag make it mandatory.
            get { return ProtectNewMailDefaultSetting == NewMessageDefaultMode.Required || MessageProtectedRequired; }
        }

        public ThirdPartyDefaultMode ThirdPartyNewMessageDefaultSetting
        {
            get { return Get("ThirdPartyNewMessageDefaultSetting", ThirdPartyDefaultMode.True); }
            set { Set("ThirdPartyNewMessageDefaultSetting", value); }
        }

        public bool ThirdPartyProtectNewMail
        {
            // Same rule as ProtectNewMail, applied to the third-party mode.
            get { return ThirdPartyNewMessageDefaultSetting != ThirdPartyDefaultMode.False || MessageProtectedRequired; }
        }

        public bool ThirdPartyNewMessageProtectionRequired
        {
            get { return ThirdPartyNewMessageDefaultSetting == ThirdPartyDefaultMode.Required || MessageProtectedRequired; }
        }

        public bool ShowSendProtectedButton
        {
            get { return Get("ShowSendProtectedButton", false); }
            set { Set("ShowSendProtectedButton", value); }
        }

        public SentItemMode SentItemHandling
        {
            get { return Get("SentItemHandling", SentItemMode.Automatic); }
            set { Set("SentItemHandling", value); }
        }

        public IncomingScanMode ScanIncomingMode
        {
            get { return Get("ScanIncomingMode", IncomingScanMode.Auto); }
            set { Set("ScanIncomingMode", value); }
        }

        public bool ScanMailOnSelection
        {
            get { return Get("ScanMailOnSelection", true); }
            set { Set("ScanMailOnSelection", value); }
        }

        public long LargeAttachmentSoftThreshold
        {
            // 15 × 1024 × 1024 = 15,728,640 bytes. The L suffix makes T long, so the default
            // matches the property type.
            get { return Get("LargeAttachmentSoftThreshold", 15L * 1024 * 1024); }
            set { Set("LargeAttachmentSoftThreshold", value); }
        }

        public bool OverrideMaxMessageSize
        {
            get { return Get("OverrideMaxMessageSize", false); }
            set { Set("OverrideMaxMessageSize", value); }
        }

        public LargeAttachmentDetectionMode LargeAttachmentDetection
        {
            get { return Get("LargeAttachmentDetection", LargeAttachmentDetectionMode.Automatic); }
            set { Set("LargeAttachmentDetection", value); }
        }

        public int ShowProcessingWindowThreshold
        {
            get { return Get("ShowProcessingWindowThreshold", 5); }
        }

        /// <summary>
        /// Because of ??, the machine key is queried only when the user lookup returns null. Both
        /// lookups run inside Read, so registry errors also yield defaultValue.
        /// </summary>
        private T Get<T>(string name, T defaultValue)
        {
            // The machine key is read only when the user's key lacks the value.
            return Read(() => RegistryHelper.GetValueEitherView(_hive, KeyName, name)
                ?? RegistryHelper.GetValueEitherView(RegistryHive.LocalMachine, KeyName, name), defaultValue);
        }

        /// <summary>
        /// This overload reads a single hive and key with no machine fallback; PritaToState reads
        /// its values through it.
        /// </summary>
        internal static T Get<T>(RegistryHive hive, string keyName, string name, T defaultValue)
        {
            return Read(() => RegistryHelper.GetValueEitherView(hive, keyName, name), defaultValue);
        }

        private static T Read<T>(Func<object> read, T defaultValue)
        {
            try
            {
                // The invariant culture makes numbers stored as text convert the same under any
                // user locale.
                return StringFormatters.ConvertStringTo(Convert.ToString(read(), CultureInfo.InvariantCulture), defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A user value written here shadows any machine value of the same name, because Get checks
        /// the user's key first.
        /// </summary>
        private void Set<T>(string name, T value)
        {
            RegistryHelper.SetValue(_hive, KeyName, name, value);
        }
    }
}
