/*
 * Request body for a new comment: text plus a viewpoint guid.
 */
using WelmeTor.Common.Hub.Fulcrum;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumCreateIssueCommentPayload {

		public string comment;
		public string viewpoint_guid;
	}
}
