/*
 * Request body for external sign-in: provider name, access code, key and return URL.
 */
namespace WelmeTor.Common.Hub.Fulcrum {
	public class ExternalAuthenticationPayload {
		public string authProvider;
		public string providerAccessCode;
		public bool singleSignIn;
		public string providerKey;
		public string returnUrl;
	}

}
