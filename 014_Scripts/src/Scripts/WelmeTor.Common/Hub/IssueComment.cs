using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// A comment on an issue. Extensions starts as an empty object, so it stays non-null when the
    /// JSON omits it.
    /// </summary>
    public class IssueComment
    {
        public string ID;
        public DateTime CreationDate;
        public DateTime ModifiedDate;
        public string IssueID;
        public string Comment;
        public string CommentAuthor;
        public string ReplyTo;

        /// <summary>
        /// Custom extension. Content of the dictionary and maximum number of key/values may be limited.
        /// WelmeTor may not recognize invalid values and as such play or processing may fail.
        /// </summary>
        public JObject Extensions = new JObject();
    }
}
