/*
 * One comment on an issue, linked by IssueID and optionally ReplyTo; unset dates stay
 * DateTime.MinValue and Extensions starts as an empty JObject.
 */
using System;
using Newtonsoft.Json.Linq;


namespace WelmeTor.Common.Hub
{
    public class IssueComment
    {
        public string       ID = null;
        public DateTime     CreationDate = DateTime.MinValue;
        public DateTime     ModifiedDate = DateTime.MinValue;
        public string       IssueID = null;
        public string       Comment = null;
        public string       CommentAuthor = null;
        public string       ReplyTo = null;
        public JObject      Extensions = new JObject();
    }
}
