/*
 * Allowed action and status strings for topics and projects.
 */
using System.Collections.Generic;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumAuthorization {
		public List<string> topic_actions;
		public List<string> topic_status;
		public List<string> project_actions;
	}
}
