namespace PritaTo.Client.Common.DataContracts
{
    using System;
    using System.Collections.Generic;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes report results laid out as a table.
    /// </summary>
    public class TabularReportResults : ReportResults
    {
        /// <summary>
        /// Gets or sets the column headers, each pairing the source field with its label.
        /// </summary>
        public List<Tuple<UserField, string>> Headers { get; set; }

        /// <summary>
        /// Gets or sets the rows of the table.
        /// </summary>
        public List<string[]> Rows { get; set; }

        /// <summary>
        /// Gets or sets the total number of results available.
        /// </summary>
        public int TotalResults { get; set; }
    }
}
