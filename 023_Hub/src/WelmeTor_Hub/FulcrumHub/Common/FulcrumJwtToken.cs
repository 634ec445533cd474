/*
 * One field per JWT payload claim. All of them are strings, including the time claims iat, nbf and
 * exp, so callers must convert those values themselves.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class JwtTokenPayload {
		public string aud;
		public string iat;
		public string nbf;
		public string exp;
		public string aio;
		public string email;
		public string name;
		public string nonce;
		public string oid;
		public string rh;
		public string sub;
		public string tid;
		public string unique_name;
		public string uti;
		public string ver;
	}

}
