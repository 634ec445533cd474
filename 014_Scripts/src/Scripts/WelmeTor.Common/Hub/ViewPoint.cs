using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// AR (Augumented Reality) instructions
    /// </summary>
    public class AR
    {
        /// <summary>
        /// Vector 3D with 3 float values.
        /// [0] = X
        /// [1] = Y
        /// [2] = Z
        /// </summary>
        public List<float[]> Points;

        /// <summary>
        /// Mark used by computer vision as reference to the origin of the environment
        /// </summary>
        public ARMarker Marker;
    }

    /// <summary>
    /// Computer vision data marker
    /// </summary>
    public class ARMarker
    {
        /// <summary>
        /// Vector 3D with 3 float values.
        /// [0] = X
        /// [1] = Y
        /// [2] = Z
        /// </summary>
        public float[] Position;

        /// <summary>
        /// Vector 3D with 3 float values.
        /// [0] = X
        /// [1] = Y
        /// [2] = Z
        /// </summary>
        public float[] Up;

        /// <summary>
        /// Vector 3D with 3 float values.
        /// [0] = X
        /// [1] = Y
        /// [2] = Z
        /// </summary>
        public float[] Forward;

        /// <summary>
        /// Computer-generated image added to the marker as reference to camera.
        /// Vector 3D with 3 float values.
        /// [0] = X
        /// [1] = Y
        /// [2] = Z
        /// </summary>
        public float[] OffsetPosition;

        /// <summary>
        /// Computer-generated image added to the marker as reference to camera.
        /// Vector 3D with 3 float values.
        /// [0] = X
        /// [1] = Y
        /// [2] = Z
        /// </summary>
        public float[] OffsetRotation;
    }

    /// <summary>
    /// The position, rotation and scale of the perspective camera
    /// </summary>
    public class PerspectiveCamera
    {
        /// <summary>
        /// Defines where the camera is pointing at with direction.
        /// </summary>
        public float[] Forward;

        /// <summary>
        /// Coordinates spatially where is the camera located.
        /// </summary>
        public float[] Position;

        /// <summary>
        /// Rotation like for the gimbal.
        /// </summary>
        public float[] Up;
    }
    
    /// <summary>
    /// Information of a resource uploaded on the current project.
    /// It can be put into another IMF5 or IMF6, 3d, image, documents,
    /// unity assets asset (bundles are considered binaries) or any type of folder desired or supported
    /// by the WelmeTor the metadata operations about project things are commonly under ./welmetor/project path
    /// for case sensitive filesystems or under ./WelmeTor/project for case insensitive filesystems.
    /// </summary>
    public class FileAsset
    {
        /// <summary>
        /// Name of the file with the extension
        /// </summary>
        public string FileName;

        /// <summary>
        /// RFC3986 URL referencing the file to load in
        /// </summary>
        public string URL;
    }

    /// <summary>
    /// Information about a viewpoint already saved or a viewpoint we are trying to upload
    /// the server to fill missing fields about the viewpoint we are trying to upload
    /// then we understand the viewpoint is new and create a new one for it with a new ID.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class Viewport
    {
        /// <summary>
        /// Optional, used to attach additional screenshots that might be used for different access. For example, the VR client might attach a 360 screenshot.
        /// This field can have multiple keys, and each value would be a URL pointing to the screenshot.
        /// If the viewport have no screenshot or currently have no additional screenshot, this field should either be null or empty.
        /// </summary>
        public Dictionary<string, string> AdditionalScreenshots;

        /// <summary>
        /// Optional, just to identify the viewpoint in a way that is easy to read for human
        /// </summary>
        public string ID;

        /// <summary>
        /// ID of the issue this viewport belongs to. With MemberSerialization.OptOut every public
        /// field of Viewport is serialized unless marked ignored, so any field added to this class
        /// is sent and read automatically.
        /// </summary>
        public string IssueID;

        /// <summary>
        /// Could be gRPC, BMTp, MQTT, AMQP, HTTP, WS, HTTPS, WSS
        /// </summary>
        public string Backend;

        /// <summary>
        /// ID referencing the project
        /// </summary>
        public string ProjectID;

        /// <summary>
        /// ID referencing the file being viewed
        /// </summary>
        public string FileID;

        /// <summary>
        /// Specified by the client and used by client
        /// </summary>
        public string Name;
        /// <summary>
        /// Position and direction of the camera pointing at
        /// </summary>
        public PerspectiveCamera PerspectiveCamera;

        /// <summary>
        /// Optional RFC3986 URL containing the thumbnail used to preview the viewpoint
        /// </summary>
        public string Screenshot;

        /// <summary>
        /// Specified by the client and used by client
        /// </summary>
        public AR AR;

        /// <summary>
        /// Specified by the client and used by client
        /// </summary>
        public string CreationDate;

        /// <summary>
        /// Specified by the client and used by client
        /// </summary>
        public string ModifiedDate;

        /// <summary>
        /// A list of ClippingPlane objects that describe the planes that have been clipped out of the viewport.
        /// </summary>
        public List<ClippingPlane> ClippingPlanes;

        /// <summary>
        /// Custom extension. Content of the dictionary and maximum number of key/values may be limited.
        /// WelmeTor may not recognize invalid values and as such play or processing may fail.
        /// </summary>
        public JObject Extensions = new JObject();
    }
    /// <summary>
    /// Planes representing clipping locations within the viewport.
    /// </summary>
    public class ClippingPlane
    {
        /// <summary>
        /// Normalized 3o vector representing the plane's location in world-space
        /// </summary>
        public float[] Location;
        /// <summary>
        /// Normalized 3o vector representing the direction of the plane
        /// </summary>
        public float[] Direction;
    }
    /// <summary>
    /// An individual message that belongs to an issue.
    /// </summary>
    public class CommentMessage
    {
        /// <summary>
        /// Optional text containing the custom comment
        /// </summary>
        public string Comment;

        /// <summary>
        /// Comment author for comments added by the user, filled by the server
        /// </summary>
        public string CommentAuthor;

        /// <summary>
        /// Comment ID is used to identify the comment specifically for things like builing a hieararchy of comments
        /// </summary>
        public string ID;

        /// <summary>
        /// Optional field that can contain a CommentID to identify which comment this is in reply to.
        /// </summary>
        public string ReplyTo;
    }
}
