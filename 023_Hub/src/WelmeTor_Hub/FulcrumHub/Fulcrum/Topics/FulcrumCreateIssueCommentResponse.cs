/*
 * Comment as returned after creation. It inherits comment and viewpoint_guid, so the echoed
 * request fields land in the same object. Dates stay strings, and authorization maps keys to
 * string lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumCreateIssueCommentResponse : FulcrumCreateIssueCommentPayload {
		public string guid;
		public string date;
		public string author;
		public string author_fullname;
		public string topic_guid;
		public string reply_to_comment_guid;
		public string modified_date;
		public string modified_author;
		public string modified_author_fullname;
		public Dictionary<string, List<string>> authorization;
		public int visibility;
		public int creatorUserId;
		public string creationTime;
		public int status;
	}
}
