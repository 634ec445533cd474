/*
 * Issue record returned after creation, with sequence numbering parts, workflow state, assignment,
 * hierarchy ids, and extensionData kept as text.
 */
using System;
using WelmeTor.Common.Hub.Fulcrum;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumCreateIssueResponse {
		public string title;
		public string description;
		/// <summary>
		/// dueDate, creationTime, lastModificationTime and completionTime are non-nullable
		/// DateTime, so absent values read as DateTime.MinValue.
		/// </summary>
		public DateTime dueDate;
		public int status;
		public int issueDefinitionId;
		public string issueDefinitionTitle;
		public int issueDefinitionOrgUnit;
		public int assignedUserId;
		public int assignedRoleId;
		public bool confidential;
		public int creatorUserId;
		public DateTime creationTime;
		public DateTime lastModificationTime;
		public string extensionData;
		public int sequenceType;
		public int sequence;
		public string sequencePrefix;
		public string sequencePrefixKey;
		public string sequenceSuffix;
		/// <summary>
		/// sequenceCode is stored as delivered; nothing here builds it from the prefix, sequence
		/// and suffix.
		/// </summary>
		public string sequenceCode;
		public string workflowStateId;
		public string workflowStateDisplayName;
		public DateTime completionTime;
		public int rootParentId;
		public int parentId;
		public int parentType;
		public int processId;
		public string moduleId;
		public string issueGuid;
		public int contactId;
		public bool isLatest;
		public int sortIndex;
		public int id;
		public int organizationUnitId;
	}
}
