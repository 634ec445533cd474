/*
 * One page of T results with count, limit, offset and filter value lists per key.
 */
using System.Collections.Generic;

namespace WelmeTor.Common.Hub
{
    public class Pagination<T>
    {
        public int Count;
        public int Limit;
        public int Offset;
        public Dictionary<string, List<string>> Filter;
        public List<T> Results;
    }
}
