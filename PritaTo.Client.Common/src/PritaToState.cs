using System;
using Microsoft.Win32;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// State shared between the PritaTo processes (the Outlook add-in, the Windows client and the
    /// client API), kept in the registry and read on each access.
    /// </summary>
    public class PritaToState
    {
        public const string KeyName = PritaToSettings.KeyName + @"\State";

        private readonly RegistryHive _hive;

        private PritaToState(RegistryHive hive)
        {
            _hive = hive;
        }

        public static readonly PritaToState CurrentUser = new PritaToState(RegistryHive.CurrentUser);

        public static readonly PritaToState LocalMachine = new PritaToState(RegistryHive.LocalMachine);

        /// <summary>
        /// Base64 of the DPAPI-protected account JSON; "" when signed out.
        /// </summary>
        public string Session
        {
            get { return Get("Session", ""); }
            set { Set("Session", value); }
        }

        /// <summary>
        /// Recently used usernames joined with ';', most recent first.
        /// </summary>
        public string UsernameMRU
        {
            get { return Get("UsernameMRU", ""); }
            set { Set("UsernameMRU", value); }
        }

        public bool IsWinClientFirstRun
        {
            get { return Get("IsWinClientFirstRun", true); }
            set { Set("IsWinClientFirstRun", value); }
        }

        public string MessagePolicies
        {
            get { return Get("MessagePolicies", ""); }
            set { Set("MessagePolicies", value); }
        }

        public DateTime LastCheckForUpdate
        {
            get { return new DateTime(Get("LastCheckForUpdate", DateTime.MinValue.Ticks)); }
            set { Set("LastCheckForUpdate", value.Ticks); }
        }

        public InstallStatus LastUpdateStatus
        {
            get { return Get("LastUpdateStatus", InstallStatus.UpToDate); }
            set { Set("LastUpdateStatus", value); }
        }

        private T Get<T>(string name, T defaultValue)
        {
            return PritaToSettings.Get(_hive, KeyName, name, defaultValue);
        }

        private void Set<T>(string name, T value)
        {
            RegistryHelper.SetValue(_hive, KeyName, name, value);
        }
    }
}
