namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes identifying information about the client device for security and logging.
    /// </summary>
    public class ClientInfo
    {
        /// <summary>
        /// Gets the user agent string of the sender's user agent or client.
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// Gets the IP address of the sender.
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Gets the source URL of the UI client.
        /// </summary>
        public string RequestUrl { get; set; }
    }
}
