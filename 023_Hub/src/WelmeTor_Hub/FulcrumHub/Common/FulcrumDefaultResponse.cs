/*
 * Response envelope: typed Result, success flag, raw JObject error and an unAuthorizedRequest
 * flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumDefaultResponse<T> {
		public T Result;
		public bool success;
		public JObject error;
		public bool unAuthorizedRequest;
	}
}
