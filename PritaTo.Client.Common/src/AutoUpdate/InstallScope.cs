/*
 * Lists install scopes; Unknown is zero, so it is the default value.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace PritaTo.Client.Common.AutoUpdate
{
    public enum InstallScope
    {
        Unknown,
        PerUser,
        AllUsers
    }
}
