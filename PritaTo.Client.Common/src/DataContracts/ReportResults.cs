namespace PritaTo.Client.Common.DataContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Base class for report results.
    /// </summary>
    [KnownType(typeof(GraphedReportResults))]
    [KnownType(typeof(TabularReportResults))]
    public class ReportResults
    {
    }
}
