/*
 * File record with checksum, names, size and url; fileSize is a 32-bit int.
 */
namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumFile {
		public string checksum;
		public string displayName;
		public int fileRefHistoryId;
		public string fileRefId;
		public int fileSize;
		public string name;
		public string url;
	}

}
