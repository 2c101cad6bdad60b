using System;
using System.Runtime.InteropServices;
using System.Security;

namespace HtmlAgilityPack
{
    /// <summary>
    /// Define the behavior of a permission helper
    /// </summary>
    [ComVisible(true)]
    public interface IPermissionHelper
    {
        /// <summary>
        /// Get if the Registry is available
        /// </summary>
        /// <returns>if the registry is available</returns>
        bool GetIsRegistryAvailable();

        /// <summary>
        /// Get if the Dns is available
        /// </summary>
        /// <returns>if the dns is available</returns>
        bool GetIsDnsAvailable();
    }

    /// <summary>
    /// A permission helper
    /// </summary>
    [ComVisible(true)]
    public class PermissionHelper : IPermissionHelper
    {
		/// <summary>
		/// Get if the Registry is available
		/// </summary>
		/// <returns>if the registry is available</returns>
		public bool GetIsRegistryAvailable()
        {
            // Starts empty and adds only the unrestricted registry permission. The check therefore
            // asks for full registry access, and a partial grant returns false.
            PermissionSet permissionSet = new PermissionSet(System.Security.Permissions.PermissionState.None);

            var regPermission = new System.Security.Permissions.RegistryPermission(System.Security.Permissions.PermissionState.Unrestricted);
            permissionSet.AddPermission(regPermission);

            // The result is true when the current AppDomain's grant set covers the requested set,
            // as a full-trust domain does.
            return permissionSet.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet);
        }

        /// <summary>
        /// Get if the Dns is available
        /// </summary>
        /// <returns>if the dns is available</returns>
        public bool GetIsDnsAvailable()
        {
            PermissionSet permissionSet = new PermissionSet(System.Security.Permissions.PermissionState.None);

            // This set holds only the unrestricted DNS permission, and the same subset rule
            // applies.
            var dnsPermission = new System.Net.DnsPermission(System.Security.Permissions.PermissionState.Unrestricted);
            permissionSet.AddPermission(dnsPermission);

            return permissionSet.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet);
        }
    }
}
