/*
 * Extends the shared hub client with typed string accessors over its SupplementaryData store. The
 * constructor passes its arguments to the base along with the fixed name "bimtrack". Each property
 * then reads and writes exactly one fixed key, so a value set through a property and the same key
 * set on SupplementaryData directly are one and the same entry.
 */
using System.Net.Http;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using WelmeTor.Common.Hub;

namespace WelmeTor.Common.Hub.BIMTrack {
	public class BIMTrackHubClient : HubClient {
		/// <summary>
		/// proxyUrl defaults to null; it is passed on unchanged, as are baseURL and
		/// persistentDataPath.
		/// </summary>
		public BIMTrackHubClient(string baseURL, string persistentDataPath, string proxyUrl = null) :
			base(baseURL, "bimtrack", persistentDataPath, proxyUrl) {
		}

		#region BIMTrack SupplemetalParams
		public string SupplementaryData_FolderID {
			get { return SupplementaryData["folderID"]; }
			set { this.SupplementaryData["folderID"] = value; }
		}

		public string SupplementaryData_Measurement {
			get { return SupplementaryData["measurement"]; }
			set { this.SupplementaryData["measurement"] = value; }
		}

		/// <summary>
		/// Matrices and offsets are held as plain strings, so any parsing or formatting is left to
		/// callers.
		/// </summary>
		public string SupplementaryData_TransformMatrix {
			get { return SupplementaryData["transformMatrix"]; }
			set { this.SupplementaryData["transformMatrix"] = value; }
		}

		public string SupplementaryData_InverseMatrix {
			get { return SupplementaryData["inverseMatrix"]; }
			set { this.SupplementaryData["inverseMatrix"] = value; }
		}

		public string SupplementaryData_ModelType {
			get { return SupplementaryData["modelType"]; }
			set { this.SupplementaryData["modelType"] = value; }
		}

		public string SupplementaryData_CenterOffset {
			get { return SupplementaryData["centerOffset"]; }
			set { this.SupplementaryData["centerOffset"] = value; }
		}

		public string SupplementaryData_SiteOffset {
			get { return SupplementaryData["siteOffset"]; }
			set { this.SupplementaryData["siteOffset"] = value; }
		}

		public string SupplementaryData_TrueNorth {
			get { return SupplementaryData["trueNorth"]; }
			set { this.SupplementaryData["trueNorth"] = value; }
		}
		#endregion
	}
}
