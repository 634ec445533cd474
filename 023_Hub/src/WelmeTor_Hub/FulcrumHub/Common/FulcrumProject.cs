/*
 * Project id and name, plus its FulcrumAuthorization lists.
 */
namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumProject {
		public string id;
		public string name;
		public string parent_project_id_extension;
		public FulcrumAuthorization authorization;
	}

}
