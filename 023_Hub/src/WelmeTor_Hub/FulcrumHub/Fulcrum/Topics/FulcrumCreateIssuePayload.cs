/*
 * Request bodies for creating an issue; extensionData is sent as a string.
 */
using Newtonsoft.Json;

namespace WelmeTor.Common.Hub.Fulcrum
{
	public class FulcrumCreateIssueExtensionData
	{
		public string value;
		/// <summary>
		/// valueData is typed object, so any JSON shape is accepted.
		/// </summary>
		public object valueData;
	}
	
	public class FulcrumCreateIssuePayload
	{
		/// <summary>
		/// Nullable, so an unset id is null rather than 0.
		/// </summary>
		public int? id { get; set; }
		public string extensionData;
		public int issueDefinitionId;
		public int organizationUnitId;
		public int parentId;
		public int rootParentId;
		public int sequenceType;
	}
}
