/*
 * Describes an external sign-in provider with a client id and extra parameters deserialized from
 * JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class ExternalAuthenticationProvider {
		public string name;
		public string clientId;
		public ProviderParams additionalParams;

		public class ProviderParams {
			/// <summary>
			/// JsonIgnore keeps these three out of serialized output; the private set-only
			/// properties below are how Newtonsoft.Json fills them, so they are read from JSON but
			/// never written back.
			/// </summary>
			[JsonIgnore] public string Authority;
			[JsonIgnore] public string LoginUrl;
			[JsonIgnore] public string LogoutUrl;
			public string DisplayName;

			[JsonProperty("Authority")]
			private string AuthoritySetter {
				set => Authority = value;
			}

			[JsonProperty("LoginUrl")]
			private string LoginUrlSetter {
				set => LoginUrl = value;
			}

			[JsonProperty("LogoutUrl")]
			private string LogoutUrlSetter {
				set => LogoutUrl = value;
			}
		}
	}

}
