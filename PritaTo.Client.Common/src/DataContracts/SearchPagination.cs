namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes the behavior of batching view of report results.
    /// </summary>
    public class SearchPagination
    {
        /// <summary>
        /// Gets or sets the index within the collection of rows to begin the index of returned data.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of rows to return in the dataset (unprocessed data).
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Gets the default object to construct from where no special preferences are needed.
        /// </summary>
        public static SearchPagination Default
        {
            get
            {
                // A new instance on every read, so callers may change it without affecting others:
                // rows 0 to 99.
                return new SearchPagination
                {
                    Offset = 0,
                    PageSize = 100
                };
            }
        }
    }
}
