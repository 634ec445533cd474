/*
 * Job record for one file-ref history entry, with scan, translation and progress states. The
 * extensionData text and the typed fileExtensionData are separate fields and are not linked here.
 */
using WelmeTor.Common.Hub.Fulcrum;
using Newtonsoft.Json;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumFileRefHistoryData {
		public int? agentJobId { get; set; }
		public int? duration { get; set; }
		public string fileRefHistoryId;
		public int jobType;
		public string agentName;
		public string message;
		public int antiVirusScanState;
		public int translationState;
		public int progress;
		public string extensionData;
		public FulcrumFileExtensionData fileExtensionData;
		public int id;
	}

}
