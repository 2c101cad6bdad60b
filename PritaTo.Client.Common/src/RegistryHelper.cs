using Microsoft.Win32;
using System;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// This class provides access (read and write) to the
    /// Registry in both 32 and 64 bit views.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// Gets a registry value from either the 32 or 64 bit view,
        /// depending on which one is populated.
        /// </summary>
        /// <param name="hive"></param>
        /// <param name="keyName"></param>
        /// <param name="valueName"></param>
        /// <returns></returns>
        public static object GetValueEitherView(RegistryHive hive, string keyName, string valueName)
        {
            // On a 64-bit OS the 64-bit view wins; the 32-bit view is read only when the 64-bit
            // value or key is absent. A 32-bit OS has only the 32-bit view.
            if (System.Environment.Is64BitOperatingSystem == true)
            {
                var result = GetValueInHiveAndView(hive, RegistryView.Registry64, keyName, valueName);

                if (result != null)
                {
                    return result;
                }
            }

            var result32 = GetValueInHiveAndView(hive, RegistryView.Registry32, keyName, valueName);
            return result32;
        }

        /// <summary>
        /// Get a specific registry value
        /// </summary>
        /// <param name="hive"></param>
        /// <param name="view"></param>
        /// <param name="keyName"></param>
        /// <param name="valueName"></param>
        /// <returns></returns>
        public static object GetValueInHiveAndView(RegistryHive hive, RegistryView view, string keyName, string valueName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
            {
                // Opened read-only; a missing key returns null instead of throwing.
                using (RegistryKey subKey = baseKey.OpenSubKey(keyName, false))
                {
                    if (subKey != null)
                    {
                        return subKey.GetValue(valueName, null);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Always stores a REG_SZ string from ToString(); a null value is stored as an empty string
        /// rather than removing the value.
        /// </summary>
        public static void SetValueInHiveAndView<T>(RegistryHive hive, RegistryView view, string keyName, string valueName, T value)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
            {
                using (RegistryKey subKey = baseKey.CreateSubKey(keyName))
                {
                    subKey.SetValue(valueName, value != null ? value.ToString() : string.Empty);
                }
            }
        }

        /// <summary>
        /// Used to write an integer value to a registry subkey and value in the specified hive and view.
        /// </summary>
        /// <param name="hive"></param>
        /// <param name="view"></param>
        /// <param name="keyName"></param>
        /// <param name="valueName"></param>
        /// <param name="intValue"></param>
        public static void SetValueInHiveAndView(RegistryHive hive, RegistryView view, string keyName, string valueName, int intValue)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
            {
                using (RegistryKey subKey = baseKey.CreateSubKey(keyName))
                {
                    // Boxed int, so it is stored as REG_DWORD, unlike the generic overload.
                    subKey.SetValue(valueName, intValue);
                }
            }
        }

        /// <summary>
        /// Simple known-space write - always writes as a string (if the passed-in string is null, will write a
        /// blank string / empty value)
        ///
        /// Uses generics so it can be used for any value type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="hive"></param>
        /// <param name="keyName"></param>
        /// <param name="valueName"></param>
        /// <param name="value"></param>
        public static void SetValue<T>(RegistryHive hive, string keyName, string valueName, T value)
        {
            // Writes both views on 64-bit so GetValueEitherView sees the same value whichever view
            // it hits first.
            if (Environment.Is64BitOperatingSystem == true)
            {
                SetValueInHiveAndView(hive, RegistryView.Registry64, keyName, valueName, value);
            }

            SetValueInHiveAndView(hive, RegistryView.Registry32, keyName, valueName, value);
        }

        public static void DeleteValueInHive(RegistryHive hive, string keyName, string valueName)
        {
            if (Environment.Is64BitOperatingSystem == true)
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                {
                    // CreateSubKey creates the key if it is missing, so deleting a value can leave
                    // an empty key behind; DeleteValue with false ignores a missing value.
                    using (RegistryKey subKey = baseKey.CreateSubKey(keyName))
                    {
                        subKey.DeleteValue(valueName, false);
                    }
                }
            }

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            {
                using (RegistryKey subKey = baseKey.CreateSubKey(keyName))
                {
                    subKey.DeleteValue(valueName, false);
                }
            }
        }

        public static void DeleteKey(RegistryHive hive, string keyName)
        {
            if (Environment.Is64BitOperatingSystem == true)
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                {
                    // With false, a missing key tree is ignored rather than throwing.
                    baseKey.DeleteSubKeyTree(keyName, false);
                }
            }

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            {
                baseKey.DeleteSubKeyTree(keyName, false);
            }
        }
    }
}
