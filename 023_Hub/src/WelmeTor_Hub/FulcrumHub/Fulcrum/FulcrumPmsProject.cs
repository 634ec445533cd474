/*
 * Project-level lists of allowed topic types, statuses, labels, priorities, stages and actions,
 * with richer records for statuses, users and visibility units.
 */
using System.Collections.Generic;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class ProjectExtensions {
		public List<string> topic_type;
		public List<string> topic_status;
		public List<string> topic_label;
		public List<string> priority;
		public List<string> user_id_type;
		public List<string> stage;
		public List<string> project_actions;
		public List<string> topic_actions;
		public List<string> comment_actions;
		public List<TopicStatusExtension> topic_status_extension;
		public List<UserTypeExtension> user_id_type_extension;
		public List<VisibilityExtension> visibility_extension;
	}

	public class TopicStatusExtension {
		public string value;
		public string text;
		public string color;
		/// <summary>
		/// weight is an int here, while FormFieldOptions.weight is a string.
		/// </summary>
		public int weight;
	}

	/// <summary>
	/// Has the same name, login, email and id fields as FulcrumUser, plus confirmation and active
	/// flags.
	/// </summary>
	public class UserTypeExtension {
		public string name;
		public string surname;
		public string userName;
		public string emailAddress;
		public bool isEmailConfirmed;
		public bool isActive;
		public int id;
	}

	public class VisibilityExtension {
		/// <summary>
		/// parentId is an int here but a string in FulcrumIssueVisibilityExtension.
		/// </summary>
		public int parentId;
		public string code;
		public string shortCode;
		public string displayName;
		public string internalName;
		public bool isAvailableOnline;
		public bool isAvailableOffline;
	}
}
