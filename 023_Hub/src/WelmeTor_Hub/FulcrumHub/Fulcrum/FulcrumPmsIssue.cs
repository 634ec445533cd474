/*
 * Deserialization model for an issue and everything attached to it. FulcrumIssue holds the core
 * fields, files, attachments, read records and a list of FulcrumIssueViewpoint in elementsEx. Each
 * viewpoint nests cameras, lines, clipping planes, bitmaps, a snapshot, component selection,
 * colouring and visibility. It also carries an extensions block with markers, a matrix and
 * measurements. Geometry throughout uses FulcrumIssuePoint.
 */
using System;
using System.Collections.Generic;
using WelmeTor.Common.Hub.Fulcrum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub.Fulcrum {
	public class FulcrumIssue {
		/// <summary>
		/// The DateTime fields here are non-nullable, so an absent key leaves DateTime.MinValue;
		/// this includes due_date and lastCommentRaisedTimeEx.
		/// </summary>
		public DateTime modified_date;
		public string modified_author;
		public int id;
		public string guid;
		public string topic_type;
		public string topic_status;
		public List<string> reference_links;
		public List<FulcrumIssueFile> files;
		public string title;
		public string priority;
		public int index;
		public List<string> labels;
		public DateTime creation_date;
		public string creation_author;
		public string assigned_to;
		public string stage;
		public string description;
		public FulcrumIssueBIMSnippet bim_snippet;
		public DateTime due_date;
		public string sequence_code;
		public string creation_revision;
		public string modified_revision;
		public string resolved_revision;
		public int shared_scope;
		public int shared_projectid;
		public bool resolved;
		public string annotation;
		public FulcrumAuthorization authorization;
		public List<FulcrumIssueVisibilityExtension> visibility_extension;
		/// <summary>
		/// attachments hold only ids, including fileRefHistoryId, and no file content.
		/// </summary>
		public List<FulcrumIssueAttachment> attachments;
		public List<FulcrumIssueViewpoint> elementsEx;
		public string organizationUnitDisplayName;
		public int organizationUnitId;
		/// <summary>
		/// Answers are keyed by string with text values; null when the JSON omits them.
		/// </summary>
		public Dictionary<string, string> answerDataEx;
		public DateTime lastCommentRaisedTimeEx;
		/// <summary>
		/// Read records per user and context, each with its own lastReadTime and
		/// contextLastReadTime.
		/// </summary>
		public List<FulcrumIssueUserReader> issueUserReadsEx;
	}

	public class FulcrumIssueFile {
		public string ifc_project;
		public string file_name;
		public string ifc_spatial_structure_element;
		public DateTime date;
		public string reference;
	}

	public class FulcrumIssueAttachment {
		public int id;
		public int issueId;
		public int fileRefHistoryId;
	}

	public class FulcrumIssueBIMSnippet {
		public string snippet_type;
		public bool is_external;
		public string reference;
		public string reference_schema;
	}

	public class FulcrumIssueVisibilityExtension {
		public string id;
		public string parentId;
		public string label;
		public string text;
		public string displayValue;
		public string value;
		public string color;
		public int sortIndex;
	}

	public class FulcrumIssueViewpoint {
		/// <summary>
		/// A const is static, so Newtonsoft.Json never writes or reads it as part of a viewpoint.
		/// </summary>
		public const string DEFAULT_COMMENT = "WelmeTor Viewpoint";
		public string displayName;
		public string viewpointType;
		public string guid;
		public string reference;
		public string issueGuid;
		public DateTime creationTime;
		public string createdBy;
		public string createdByEmailAddress;
		/// <summary>
		/// Both a list of comments and a single comment string are present; they are independent
		/// fields.
		/// </summary>
		public List<FulcrumIssueComment> comments;
		public string comment;
		public string annotationData;
		/// <summary>
		/// index and endIndex are plain ints and default to 0 when absent.
		/// </summary>
		public int index;
		public int endIndex;
		public FulcrumIssueCamera orthogonal_camera;
		public FulcrumIssueCamera perspective_camera;
		public List<FulcrumIssueLine> lines;
		public List<FulcrumIssueClippingPlane> clipping_planes;
		public List<FulcrumIssueBitmap> bitmaps;
		public FulcrumIssueSnapshot snapshot;
		public FulcrumIssueComponent components;
		public FulcrumIssueExtensions extensions;
	}

	public class FulcrumIssueComment {
		public string id;
		public string message;
		public DateTime raisedTime;
		public string bimViewpointId;
		public int tagId;
		public string issueGuid;
		public int issueId;
		public int visibility;
		public int creatorUserId;
	}

	public class FulcrumIssueCamera {
		public FulcrumIssuePoint camera_view_point;
		public FulcrumIssuePoint camera_direction;
		public FulcrumIssuePoint camera_up_vector;
		/// <summary>
		/// field_of_view and view_to_world_scale are floats here, whereas
		/// FulcrumIssueExtensions.viewWorldScale is an int.
		/// </summary>
		public float field_of_view;
		public float view_to_world_scale;
	}

	public class FulcrumIssueLine {
		public FulcrumIssuePoint start;
		public FulcrumIssuePoint end;
	}

	public class FulcrumIssueClippingPlane {
		public FulcrumIssuePoint location;
		public FulcrumIssuePoint direction;
	}

	public class FulcrumIssueBitmap {
		public string bitmap_type;
		public FulcrumIssuePoint location;
		public FulcrumIssuePoint normal;
		public FulcrumIssuePoint up;
		public float height;
		public string guid;
	}

	public class FulcrumIssueSnapshot {
		public string snapshot_type;
		public string snapshot_data;
	}

	/// <summary>
	/// SubComponent is shared by selection, by each Coloring entry and by Visibility.exceptions, so
	/// one component shape serves all three.
	/// </summary>
	public class FulcrumIssueComponent {
		public List<SubComponent> selection;
		public List<Coloring> coloring;
		public Visibility visibility;

		public class SubComponent {
			public string ifc_guid;
			public string originating_system;
			public string authoring_tool_id;
		}

		public class Coloring {
			public string color;
			public List<SubComponent> components;
		}

		public class Hint {
			public bool spaces_visible;
			public bool space_boundaries_visible;
			public bool openings_visible;
		}

		public class Visibility {
			/// <summary>
			/// default_visibility is paired with an exceptions list of components and a hints
			/// object.
			/// </summary>
			public bool default_visibility;
			public List<SubComponent> exceptions;
			public Hint view_setup_hints;
		}
	}

	public class FulcrumIssueUserReader {
		public int context;
		public DateTime lastReadTime;
		public DateTime contextLastReadTime;
		public int issueId;
		public int userId;
		public int id;
	}

	public class FulcrumIssueExtensions {
		public List<Marker> markers;
		/// <summary>
		/// Matrix entries are keyed by string; no size or key set is enforced here.
		/// </summary>
		public Dictionary<string, float> mvMatrix;
		public int viewWorldScale;
		public bool xray_mode;
		public bool isolationMode;
		public string topicGuid;
		public Measurements measurements;

		/// <summary>
		/// setbacks and the measurement entries stay raw JObject, so their shape is not checked on
		/// load.
		/// </summary>
		public List<JObject> setbacks;
		public IssueUGC ugc;

		public class Marker {
			public string guid;
			public FulcrumIssuePoint point;
			public string type;
		}

		public class Measurements {
			/// <summary>
			/// Each list starts empty, so a missing key yields an empty list rather than null; an
			/// explicit JSON null still replaces it with null under default settings.
			/// </summary>
			public List<JObject> angle = new List<JObject>();
			public List<JObject> area = new List<JObject>();
			public List<JObject> distance = new List<JObject>();
			public List<JObject> distanceOrigin = new List<JObject>();
			public List<JObject> pathDistance = new List<JObject>();
			public List<JObject> protractor = new List<JObject>();
			public List<JObject> slope = new List<JObject>();
			public List<JObject> turningRadius = new List<JObject>();
			public List<JObject> turningRadiusCircle = new List<JObject>();
			public List<JObject> elementPlaneSetback = new List<JObject>();
		}
	}

	/// <summary>
	/// Single-precision x, y and z plus an ifc_guid string; a missing coordinate reads as 0.
	/// </summary>
	public class FulcrumIssuePoint {
		public float x;
		public float y;
		public float z;
		public string ifc_guid;
	}
}
