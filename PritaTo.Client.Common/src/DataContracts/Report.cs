namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a resource containing the criteria to generate a report of events or activities on the system.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// Gets the ID of the report definition.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets the name of the report definition.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the graph or tabular output type of the report.
        /// </summary>
        public ReportType ReportType { get; set; }
    }
}
