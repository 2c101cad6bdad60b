namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a page that allows a user to log into the service.
    /// </summary>
    public class LoginPage : Page
    {
    }
}
