using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// An organization account. Extensions here is a flat string-to-string dictionary, not a
    /// JObject, so nested values cannot be stored, and it is null unless the JSON supplies it.
    /// </summary>
    public class Organization
    {
        /// <summary>
        /// Public account name
        /// </summary>
        public string AccountName;

        /// <summary>
        /// Until now the unique entity identifier was the email of a user,
        /// but since with the new system we moved to an organization concept
        /// each organization can have their own way to identify users while still being different from email used for login mechanism.
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// Custom extension. Content of the dictionary and maximum number of key/values may be limited.
        /// WelmeTor may not recognize invalid values and as such play or processing may fail.
        /// </summary>
        public Dictionary<string, string> Extensions;
    }
}
