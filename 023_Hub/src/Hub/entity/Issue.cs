/*
 * Issue record with assignment, comments, dates, status, type, pin position and viewports.
 * DateTime.MinValue marks a date that was never set and Index starts at 0. Extensions and UGC
 * start as empty objects, not null, so callers can add to them directly. AssignedTo, Comments and
 * the other reference fields start null.
 */
using System;
using Newtonsoft.Json.Linq;


namespace WelmeTor.Common.Hub
{
    public class Issue
    {
        public string               AssignedTo;
        public CommentMessage[]     Comments;
        public string               CreationAuthor = null;
        public DateTime             CreationDate = DateTime.MinValue;
        public string               Description = null;
        public DateTime             DueDate = DateTime.MinValue;
        public string               ID = null;
        public int                  Index = 0;
        public string               Location = null;
        public DateTime             ModifiedDate = DateTime.MinValue;
        public JObject              Extensions = new JObject();
        public float[]              PinPosition = null;
        public string               Status = null;
        public string               Title = null;
        public string               Type = null;
        public Viewport[]           Viewports = null;
        public string               WelmeTorVersion = null;
        public IssueUGC             UGC = new IssueUGC();
    }
}
