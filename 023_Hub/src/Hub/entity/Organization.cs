/*
 * Organization with an integer ID, account and display names, and string-to-string Extensions.
 */
using System.Collections.Generic;

namespace WelmeTor.Common.Hub
{
    public class Organization
    {
        public int                          ID;
        public string                       AccountName;
        public string                       DisplayName;
        public Dictionary<string, string>   Extensions;
    }
}
