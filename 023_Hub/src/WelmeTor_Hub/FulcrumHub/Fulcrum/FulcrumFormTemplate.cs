/*
 * Form template summary: an IssueDefinition plus counts of issues, workflow events and file-ref
 * events, with the owning unit's display name.
 */
using System;
using System.Collections.Generic;
using WelmeTor.Common.Hub.Fulcrum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FormTemplate {
		public IssueDefinition issueDefinition;
		public int issueCount;
		public int workflowEventCount;
		public string organizationUnitDisplayName;
		public int fileRefEventCount;
	}

	/// <summary>
	/// Full issue-definition record. issueType nests the type's title, order and unit, and sits
	/// alongside the flat issueTypeId and issueTypeDisplayName fields.
	/// </summary>
	public class IssueDefinition {
		public bool hasUnpublishDraft;
		public IssueDefinitionType issueType;
		/// <summary>
		/// These DateTime fields are non-nullable, so a missing key leaves DateTime.MinValue.
		/// </summary>
		public DateTime creationTime;
		public string creatorUserDisplayName;
		public DateTime lastModificationTime;
		public string lastModifierUserDisplayName;
		public string title;
		public string internalName;
		public string description;
		public int version;
		public int issueDefinitionStatus;
		public int issueDefinitionType;
		public int issueTypeId;
		public string issueTypeDisplayName;
		public string intent;
		public string shortCode;
		/// <summary>
		/// options is kept as a string, unlike the typed features list.
		/// </summary>
		public string options;
		public List<IssueDefinitionFeature> features;
		public string uniqueId;
		public bool isAssignable;
		public bool hasOwnPermissions;
		public int visibility;
		public int id;
		public int organizationUnitId;
	}

	public class IssueDefinitionType {
		public string title;
		public string description;
		public int order;
		public int id;
		public int organizationUnitId;
	}

	public class IssueDefinitionFeature {
		public string element;
	}

}
