namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes a <see cref="Download"/> assigned to a specific <see cref="Organization"/>.
    /// </summary>
    public class AssignedDownload
    {
        /// <summary>
        /// Gets the ID of the download.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets details about the download.
        /// </summary>
        public Download Download { get; set; }
    }
}
