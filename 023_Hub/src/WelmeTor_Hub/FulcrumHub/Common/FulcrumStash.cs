/*
 * Stash with an access token, a text payload, a remaining-use count, an expiry time and attached
 * files.
 */
using System;
using System.Collections.Generic;
using WelmeTor.Common.Hub.Fulcrum;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumStash {
		public string token;
		public string payload;
		public int remainingUses;
		public DateTime expiresOn;
		public List<FulcrumFile> files;
	}

}
