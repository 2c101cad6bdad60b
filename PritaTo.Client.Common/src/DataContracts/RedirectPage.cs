namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a page that simply redirects to a new URL.
    /// </summary>
    public class RedirectPage : Page
    {
        /// <summary>
        /// Gets or sets the destination to which the page is redirected.
        /// </summary>
        public string Destination { get; set; }
    }
}
