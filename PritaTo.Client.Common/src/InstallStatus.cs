/*
 * Lists the states an update check passes through, ending at up to date or error.
 */
namespace PritaTo.Client.Common
{
    public enum InstallStatus
    {
        UpToDate,
        Error,
        Checking,
        Downloading,
        Installing
    }
}
