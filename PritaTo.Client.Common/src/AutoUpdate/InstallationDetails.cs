/*
 * Reads the add-in's install facts from the registry once, at construction. These are the scope,
 * install folder, version, whether auto-update is off, and the version suffix of Outlook's current
 * ProgID. Each Current call builds a new instance, so it sees the registry as it is at that
 * moment. The properties only return the captured values.
 */
using System;
using Microsoft.Win32;

namespace PritaTo.Client.Common.AutoUpdate
{
    /// <summary>
    /// Extracts the installation information from the registry.
    /// </summary>
    public class InstallationDetails
    {
        private InstallScope _scope;
        private string _location;
        private Version _installedVersion;
        private string _outlookVersion;
        private bool _noAutoUpdate;

        public static InstallationDetails Current
        {
            get
            {
                return new InstallationDetails();
            }
        }

        protected InstallationDetails()
        {
            using (var keyInstallation = GetInstallationRegistryKey(false))
            {
                ExtractDetails(keyInstallation);
            }
        }

        /// <summary>
        /// Looks in the 32-bit view of HKEY_CURRENT_USER first, then HKEY_LOCAL_MACHINE, and
        /// returns the first installation key found. A per-user install therefore wins over a
        /// machine-wide one, and null means neither exists.
        /// </summary>
        private RegistryKey GetInstallationRegistryKey(bool writable)
        {
            RegistryKey keyInstallation;

            using (var baseClient = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            {
                keyInstallation = TryToOpenInstallationKey(baseClient);
                if (keyInstallation != null)
                {
                    return keyInstallation;
                }
            }
            using (var baseClient = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                keyInstallation = TryToOpenInstallationKey(baseClient);
                if (keyInstallation != null)
                {
                    return keyInstallation;
                }
            }
            return null;
        }

        private RegistryKey TryToOpenInstallationKey(RegistryKey hiveKey)
        {
            return hiveKey.OpenSubKey(@"Software\PritaTo\OutlookAddin\Installation", false);
        }

        private void ExtractDetails(RegistryKey keyInstallation)
        {
            // With no installation key, the scope is Unknown, the location is empty, the version
            // is default-constructed and auto-update stays on.
            if (keyInstallation == null)
            {
                _scope = InstallScope.Unknown;
                _location = "";
                _installedVersion = new Version();
                _noAutoUpdate = false;
            }
            else
            {
                _location = (string)keyInstallation.GetValue("InstallLocation");
                _installedVersion = Version.Parse((string)keyInstallation.GetValue("Version"));
                // A missing or empty InstallScope value means PerUser, "1" means AllUsers, and any
                // other text means Unknown.
                switch ((string) keyInstallation.GetValue("InstallScope", ""))
                {
                    case "":
                        _scope = InstallScope.PerUser;
                        break;
                    case "1":
                        _scope = InstallScope.AllUsers;
                        break;
                    default:
                        _scope = InstallScope.Unknown;
                        break;
                }

                // Only the exact lowercase string "y" turns auto-update off.
                _noAutoUpdate = (string)keyInstallation.GetValue("NoAutoUpdate", "") == "y";
            }

            var keyOutlookVersion = Registry.ClassesRoot.OpenSubKey(@"Outlook.Application\CurVer", false);
            if (keyOutlookVersion != null)
            {
                var outlookProgId = (string)keyOutlookVersion.GetValue(string.Empty);
                // Keeps the text after the last dot, so a ProgID of Outlook.Application.16 gives
                // 16. With no dot, LastIndexOf is -1 and the whole value is kept. If the CurVer
                // key is absent, the field stays null.
                _outlookVersion = outlookProgId.Substring(outlookProgId.LastIndexOf(".") + 1);
            }
        }

        public InstallScope Scope
        {
            get
            {
                return _scope;
            }
        }

        public string InstallPath
        {
            get
            {
                return _location;
            }
        }

        public Version InstalledVersion
        {
            get
            {
                return _installedVersion;
            }
        }

        public string OutlookVersion
        {
            get
            {
                return _outlookVersion;
            }
        }

        public bool NoAutoUpdate
        {
            get
            {
                return _noAutoUpdate;
            }
        }
    }
}
