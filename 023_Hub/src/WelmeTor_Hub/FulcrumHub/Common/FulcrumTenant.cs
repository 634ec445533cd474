/*
 * Tenant identified by a numeric id, with tenancyName and a display name.
 */
namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumTenant {
		public int id;
		public string tenancyName;
		public string name;
	}

}
