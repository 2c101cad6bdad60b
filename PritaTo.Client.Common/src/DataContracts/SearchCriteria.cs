namespace PritaTo.Client.Common.DataContracts
{
    using System.Collections.Generic;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a collection of <see cref="SearchCriterion{T}"/> used to search and retrieve
    /// objects that match the collection.
    /// </summary>
    /// <typeparam name="T">The datatype of the search criteria.</typeparam>
    public class SearchCriteria<T>
    {
        /// <summary>
        /// Gets or sets the ID of the root object to search under.
        /// </summary>
        public string RootObjectID { get; set; }

        /// <summary>
        /// Gets or sets the list of criteria on which to search.
        /// </summary>
        public List<SearchCriterion<T>> Criteria { get; set; }

        /// <summary>
        /// Gets or sets an operator applied to the collection of results.
        /// </summary>
        public BooleanOperator Operator { get; set; }
    }
}
