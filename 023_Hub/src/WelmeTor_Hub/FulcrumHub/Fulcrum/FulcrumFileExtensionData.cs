/*
 * Typed form of a file's extension data: a shared_coordinates tag under the file metadata, and the
 * model's manifest path, translation time and file references.
 */
using Newtonsoft.Json.Linq;
using WelmeTor.Common.Hub.Fulcrum;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumFileExtensionData {
		public FulcrumFileMetadata fileMetadata;
		public FulcrumBimModelMetadata bimModelMetadata;
	}

	public class FulcrumFileMetadata {
		public FulcrumTag shared_coordinates;
	}

	public class FulcrumBimModelMetadata {
		public string manifestPath;
		public string lastTranslated;
		public string fileRefId;
		public int fileRefHistoryId;
		public string fileName;
	}
}
