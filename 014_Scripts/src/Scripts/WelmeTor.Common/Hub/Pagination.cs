using System.Collections.Generic;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// One page of a search result. Offset and Limit select a window within Count total items; for
    /// example Count 45, Limit 20, Offset 40 gives a last page of 5 Results.
    /// </summary>
    public class Pagination<T>
    {
        /// <summary>
        /// The total amount of items that have been found. Matches the maximum number for pagination
        /// </summary>
        public int Count;

        /// <summary>
        /// The amount of items to return per page
        /// </summary>
        public int Limit;

        /// <summary>
        /// The amount of items to be skipped
        /// </summary>
        public int Offset;

        /// <summary>
        /// The applied filters for this request. Each key is an array containing the possible options to match.
        /// The intersection of all keys are applied to the returned results.
        /// </summary>
        public Dictionary<string, List<string>> Filter;

        /// <summary>
        /// The searched results for this page
        /// </summary>
        public List<T> Results;
    }
}
