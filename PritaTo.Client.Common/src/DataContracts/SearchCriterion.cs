namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// A criteria upon which objects can be selected.
    /// </summary>
    /// <typeparam name="T">The datatype of the search criteria.</typeparam>
    public class SearchCriterion<T>
    {
        /// <summary>
        /// Gets the field or variable on which a value of this object will be evaluated against
        /// with the specified operator.
        /// </summary>
        public T Field { get; set; }

        /// <summary>
        /// Gets the comparison operator to evaluate the field against.
        /// </summary>
        public ComparisonOperator ComparisonOperator { get; set; }

        /// <summary>
        /// Gets the value of the serialized data type to compare the field against.
        /// </summary>
        public string Value { get; set; }
    }
}
