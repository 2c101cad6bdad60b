namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes the settings related to how large objects are uploaded and whether
    /// the user incurs a cost for exceeding quotas.
    /// </summary>
    public class LargeAttachmentSettings
    {
        /// <summary>
        /// The maximum bandwidth (upload speed), in megabytes per second, we'll allow a user to upload.
        /// </summary>
        public int MaxBandwidthMBs;

        /// <summary>
        /// Specifies whether or not to allow users to continue uploading attachments
        /// when their large attachment quota is exceeded.
        /// </summary>
        public bool AllowOverage;

        /// <summary>
        /// The per-megabyte cost to send over the monthly quota.
        /// </summary>
        public decimal OverageRatePerMB;

        /// <summary>
        /// The size in megabytes below which we still want to include the attachment with the message body.
        /// </summary>
        public int SizeThresholdMBs;
    }
}
