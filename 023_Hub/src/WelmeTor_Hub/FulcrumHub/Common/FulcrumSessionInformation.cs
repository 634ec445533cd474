/*
 * Current-session snapshot. User, tenant and organization units are typed, while impersonation,
 * application, theme and session details stay raw JObject values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelmeTor.Common.Hub.Fulcrum;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class SessionInformation {
		public FulcrumUser user;
		public JObject impersonatorUser;
		public FulcrumTenant tenant;
		public JObject impersonatorTenant;
		public JObject application;
		public JObject theme;
		public JObject userSession;
		public List<FulcrumOrganization> userOrganizationUnits;
	}
}
