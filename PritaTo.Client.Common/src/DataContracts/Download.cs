namespace PritaTo.Client.Common.DataContracts
{
    using System;
    using System.Linq;

    /// <summary>
    /// Describes the location and parameters of an application update.
    /// </summary>
    public class Download
    {
        /// <summary>
        /// Gets the remote filename from which the client should save the download.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets a command line the operating system should execute to invoke the installer.
        /// </summary>
        public string InstallArguments { get; set; }

        /// <summary>
        /// Gets the URL from which the client should download the file.
        /// </summary>
        public Uri DownloadUrl { get; set; }

        /// <summary>
        /// Gets the target application version compatible with the update.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Gets the cryptographic signature hash of the update file.
        /// </summary>
        public byte[] Signature { get; set; }

        /// <summary>
        /// Gets the fixed size in bytes of the downloaded file.
        /// </summary>
        public long Size { get; set; }
    }
}
