namespace PritaTo.Client.Common.DataContracts
{
    using System.Runtime.Serialization;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a localized page of content accessible from the client.
    /// </summary>
    [KnownType(typeof(LoginPage))]
    [KnownType(typeof(RedirectPage))]
    public class Page
    {
        /// <summary>
        /// Gets or sets the unique ID of the page.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the unique ID of the organization to which this page belongs.
        /// </summary>
        public string OrganizationID { get; set; }

        /// <summary>
        /// Gets or sets the URL of the page.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the content and scope of this page.
        /// </summary>
        public PageType PageType { get; set; }
    }
}
