/*
 * Organization unit as listed in a session, with naming fields, the parent's internal name, and
 * availability, membership and default flags.
 */
using WelmeTor.Common.Hub.Fulcrum;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumOrganization {
		public int id;
		public string parentInternalName;
		public string displayName;
		public string internalName;
		public string code;
		public bool isDesignSync;
		public bool isAvailableOffline;
		public bool isAvailableOnline;
		public bool isAvailableDashboard;
		public bool isMember;
		public bool isDefault;
	}
}
