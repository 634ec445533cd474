/*
 * Links a fileRefId and several history ids to one issue.
 */
using System.Collections.Generic;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumCreateIssueAttachmentPayload {
		public string fileRefId;
		public int issueId;
		public List<int> fileRefHistoryId;
	}
}
