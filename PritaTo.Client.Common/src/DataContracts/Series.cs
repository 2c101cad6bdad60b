namespace PritaTo.Client.Common.DataContracts
{
    using System;
    using System.Collections.Generic;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a series in a timeline graph.
    /// </summary>
    public class Series
    {
        /// <summary>
        /// Gets the variable corresponding to the source data.
        /// </summary>
        public UserField Variable { get; set; }

        /// <summary>
        /// Gets the unique label of the series.
        /// </summary>
        public string Label { get; set; }
        
        /// <summary>
        /// Gets the data points for each date in the timeline.
        /// </summary>
        public List<Tuple<DateTime, int>> Data { get; set; }
    }
}
