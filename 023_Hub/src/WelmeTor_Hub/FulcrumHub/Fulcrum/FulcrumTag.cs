/*
 * Generic labelled tag with a value, display text, parent id and unit; FulcrumCoordinates holds a
 * float array of any length.
 */
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumTag {
		public string label;
		public string text;
		public string value;
		public string displayValue;
		public string displayName;
		public string parentId;
		public int id;
		public int organizationUnitId;
	}

	public class FulcrumCoordinates {
		public float[] coordinates;
	}
}
