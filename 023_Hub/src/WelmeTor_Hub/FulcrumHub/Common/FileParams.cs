/*
 * Holds a file's connection and stash identifiers; ParamNames builds a new instance on each call
 * whose fields hold the matching key names instead.
 */
namespace WelmeTor.Common.Hub.Fulcrum {
	public class FileParams {
		public string AppUrl;
		public string RemoteServiceUrl;
		public string OrganizationUnitId;
		public string TenantId;
		public string StashId;

		public FileParams ParamNames {
			get {
				return new FileParams {
					AppUrl = "appUrl",
					RemoteServiceUrl = "remoteServiceUrl",
					OrganizationUnitId = "organizationUnitId",
					TenantId = "TenantId",
					StashId = "stash"
				};
			}
		}
	}
}
