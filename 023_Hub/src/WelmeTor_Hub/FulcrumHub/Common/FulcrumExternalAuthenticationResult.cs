/*
 * Token set returned after external sign-in, with access and refresh token lifetimes given in
 * seconds.
 */
namespace WelmeTor.Common.Hub.Fulcrum {
	public class ExternalAuthenticationResult {
		public string accessToken;
		public string encryptedAccessToken;
		public int expireInSeconds;
		public bool waitingForActivation;
		public string returnUrl;
		public string refreshToken;
		public bool enableRefreshToken;
		public int refreshTokenExpireInSeconds;
	}

}
