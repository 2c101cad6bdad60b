namespace PritaTo.Client.Common.DataContracts
{
    using System.Collections.Generic;

    /// <summary>
    /// Describes report results laid out as a timeline graph.
    /// </summary>
    public class GraphedReportResults : ReportResults
    {
        /// <summary>
        /// Gets or sets the series plotted in the graph.
        /// </summary>
        public List<Series> Series { get; set; }
    }
}
