/*
 * Converts issue data between Fulcrum's BCF-style shapes and WelmeTor's Issue, Viewport, camera
 * and clipping-plane types, in both directions. Point conversions read shared static matrices and
 * a Measurement scale that callers set beforehand. Positions use the full transform and scale,
 * while direction vectors use only the rotation. ToWelmeTor on a FulcrumIssue builds a base issue,
 * converts each viewpoint, and takes highlighted elements and a pin position from the first
 * viewpoints that carry them. ToFulcrum on a Viewport builds a viewpoint with camera, clipping
 * planes, selection, snapshot and a pin marker.
 */
using System.Collections.Generic;
using System;
using WelmeTor.Common.Hub.WelmeTor;
using WelmeTor.Common.IMF;
using Newtonsoft.Json;
using static WelmeTor.Common.Hub.Fulcrum.FulcrumIssueExtensions;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub.Fulcrum
{
    public static class FulcrumExtensions
    {
        /// <summary>
        /// Shared static state read by every point conversion. These fields start as identity and
        /// nothing in this class updates them, so callers set them before converting. Forward and
        /// inverse pairs are applied in opposite directions, so a round trip returns its input only
        /// when each inverse truly inverts its partner.
        /// </summary>
        public static Matrix4 TransformMatrix = Matrix4.Identity;
        public static Matrix4 RotationMatrix = Matrix4.Identity;
        public static Matrix4 InverseTransformMatrix = Matrix4.Identity;
        public static Matrix4 InverseRotationMatrix = Matrix4.Identity;

        /// <summary>
        /// Multiplied in after the forward transform and divided out before the inverse one. Values
        /// within 0.0001 of zero are skipped in both directions, which also avoids dividing by
        /// zero.
        /// </summary>
        public static float Measurement = 1;

        // ToWelmeTor
        public static float[] ToWelmeTor(this FulcrumIssuePoint point, bool applyScaleAndOffset = false, Matrix4 mvMatrix = null)
        {
            var position = new Vec3(point.x, point.y, point.z);
            // Positions get the full transform, then the scale: with an identity transform and
            // Measurement 0.3048, (1,0,0) becomes (0.3048,0,0). Directions are only rotated and
            // normalized to length one. When the needed matrix is null, the input comes back
            // unchanged.
            if (applyScaleAndOffset && TransformMatrix != null)
            {
                position = TransformMatrix * position;
                if (Math.Abs(Measurement) > 0.0001) position *= Measurement;
            }
            else if (RotationMatrix != null) position = (RotationMatrix * position).Normalized;
            return position.AsArray;
        }

        // ToFulcrum
        public static FulcrumIssuePoint ToFulcrum(this float[] point, bool applyScaleAndOffset = false, string ifcGuid = null, float[] sharedCoordinates = null)
        {
            // Anything but a three-element array yields null after a warning, so callers must
            // handle a null point.
            if (point == null || point.Length != 3)
            {
                Logger.LogWarning($"[FulcrumIssuePoint][ToFulcrum] Point is null. {JsonConvert.SerializeObject(point)}");
                return null;
            }

            var position = new Vec3(point[0], point[1], point[2]);
            if (applyScaleAndOffset && InverseTransformMatrix != null)
            {
                // Mirrors ToWelmeTor in reverse order: the scale is divided out first, then the
                // inverse transform is applied, so (0.3048,0,0) returns to (1,0,0) under the same
                // settings. Directions are rotated back without renormalizing.
                if (Math.Abs(Measurement) > 0.0001) position *= 1 / Measurement;
                position = InverseTransformMatrix * position;
            }
            else if (InverseRotationMatrix != null) position = InverseRotationMatrix * position;

            return new FulcrumIssuePoint()
            {
                x = position.X,
                y = position.Y,
                z = position.Z,
                ifc_guid = ifcGuid
            };
        }

        // ProcessPinPosition
        public static FulcrumIssuePoint ProcessPinPosition(this FulcrumIssuePoint point, bool toWelmeTor, float[] sharedCoordinates = null)
        {
            // Swaps y and z, then flips one axis depending on direction, so the two directions
            // undo each other. Toward WelmeTor, (1,2,3) becomes (1,3,2) and then (1,-3,2); back
            // toward Fulcrum, (1,-3,2) becomes (1,2,-3) and then (1,2,3).
            var processedPosition = new FulcrumIssuePoint()
            {
                x = point.x,
                y = point.z,
                z = point.y
            };

            if (toWelmeTor) processedPosition.y *= -1f;
            else processedPosition.z *= -1f;

            return processedPosition;
        }

        // ToWelmeTor
        public static IssueType ToWelmeTorIssueType(this FormFieldOptions item, int orderIndex = 0, bool isAllowed = true, string color = "ffffff")
        {
            // A non-empty label fills both ID and Name; only without one do the option's id and
            // text fill them separately.
            return new IssueType
            {
                ID = !string.IsNullOrEmpty(item.label) ? item.label : item.id,
                Name = !string.IsNullOrEmpty(item.label) ? item.label : item.text,
                OrderIndex = orderIndex,
                ColorCode = color,
                IsAllowed = true
            };
        }

        // ToWelmeTor
        public static IssueStatus ToWelmeTorIssueStatus(this FormFieldOptions item, int orderIndex = 0, bool isDefaultActive = true)
        {
            // Uses the same label-first rule as issue types. The color loses its '#', so "#ff0000"
            // is stored as "ff0000", the same bare-hex form as the issue type default.
            return new IssueStatus
            {
                ID = !string.IsNullOrEmpty(item.label) ? item.label : item.id,
                Name = !string.IsNullOrEmpty(item.label) ? item.label : item.text,
                OrderIndex = orderIndex,
                ColorCode = item.color.Replace("#", ""),
                IsDefaultActive = isDefaultActive
            };
        }

        // ToWelmeTor Base Issue
        public static Issue ToWelmeTorBaseIssue(this FulcrumIssue fulcrumIssue)
        {
            if (fulcrumIssue == null) return null;
            var issue = new Issue
            {
                ID = fulcrumIssue.guid,
                Index = fulcrumIssue.index,
                Title = fulcrumIssue.title,
                Description = fulcrumIssue.description,
                Status = fulcrumIssue.topic_status,
                Type = fulcrumIssue.topic_type,
                AssignedTo = fulcrumIssue.assigned_to,
                CreationAuthor = fulcrumIssue.creation_author,
                CreationDate = fulcrumIssue.creation_date,
                DueDate = fulcrumIssue.due_date,
                ModifiedDate = fulcrumIssue.modified_date
            };

            // Keeps a full JSON copy of the Fulcrum issue under "raw", made by serializing and
            // reparsing, plus a flag marking the issue as created in the backend. Viewports,
            // highlighted elements and the pin are filled later by ToWelmeTor.
            issue.Extensions = new JObject();
            issue.Extensions.Add("raw", JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(fulcrumIssue)));
            issue.Extensions.Add("CreatedInBackendPlatform", true);
            return issue;
        }

        // ToWelmeTor
        public static PerspectiveCamera ToWelmeTor(this FulcrumIssueCamera camera)
        {
            if (camera == null) return null;
            // Only the view point is a position and gets scale and offset; the direction and up
            // vectors are only rotated.
            return new PerspectiveCamera()
            {
                Forward = camera.camera_direction.ToWelmeTor(),
                Position = camera.camera_view_point.ToWelmeTor(applyScaleAndOffset: true),
                Up = camera.camera_up_vector.ToWelmeTor(),
            };
        }

        // ToFulcrum
        public static FulcrumIssueCamera ToFulcrum(this PerspectiveCamera camera, float[] sharedCoordinates = null)
        {
            if (camera == null) return null;
            // The field of view is written as a fixed 33 rather than taken from the camera.
            return new FulcrumIssueCamera()
            {
                camera_direction = camera.Forward.ToFulcrum(),
                camera_view_point = camera.Position.ToFulcrum(applyScaleAndOffset: true),
                camera_up_vector = camera.Up.ToFulcrum(),
                field_of_view = 33
            };
        }

        public static Matrix4 ToMatrix(this FulcrumIssueCamera camera)
        {
            // Builds a world matrix from the camera: translation from the view point, rotation
            // looking along the negated direction with the given up vector, and unit scale. A null
            // camera gives identity. None of the static matrices or Measurement are applied here.
            if(camera == null) return Matrix4.Identity;
            var up = camera.camera_up_vector;
            var upVec = new Vec3(up.x, up.y, up.z);
            var forward = camera.camera_direction;
            var forwardVec = new Vec3(-forward.x, -forward.y, -forward.z);
            var viewPoint = camera.camera_view_point;
            var viewPointVec = new Vec3(viewPoint.x, viewPoint.y, viewPoint.z);

            var rot = Quaternion.LookRotation(forwardVec, upVec);
            var matrix = new Matrix4().Compose(viewPointVec, rot, Vec3.One);
            Logger.Log("[ToMatrix] Matrix: " + matrix.Serialize());
            return matrix;
        }

        public static ClippingPlane ToWelmeTor(this FulcrumIssueClippingPlane plane)
        {
            if (plane == null) return null;
            // As with the camera, the plane location is treated as a position, and its direction
            // is only rotated.
            return new ClippingPlane()
            {
                Location = plane.location.ToWelmeTor(applyScaleAndOffset: true),
                Direction = plane.direction.ToWelmeTor()
            };
        }

        public static FulcrumIssueClippingPlane ToFulcrum(this ClippingPlane plane, float[] sharedCoordinates = null)
        {
            if (plane == null) return null;
            return new FulcrumIssueClippingPlane()
            {
                location = plane.Location.ToFulcrum(applyScaleAndOffset: true, sharedCoordinates: sharedCoordinates),
                direction = plane.Direction.ToFulcrum()
            };
        }

        public static List<ClippingPlane> ToWelmeTor(this List<FulcrumIssueClippingPlane> planes)
        {
            // Keeps order and count. A null list gives null, and a null entry becomes a null entry
            // because the single-plane conversion returns null for null.
            if (planes == null) return null;
            var result = new List<ClippingPlane>();
            foreach (var plane in planes) result.Add(plane.ToWelmeTor());
            return result;
        }

        public static List<FulcrumIssueClippingPlane> ToFulcrum(this List<ClippingPlane> planes, float[] sharedCoordinates = null)
        {
            if (planes == null) return null;
            var result = new List<FulcrumIssueClippingPlane>();
            foreach (var plane in planes) result.Add(plane.ToFulcrum(sharedCoordinates));
            return result;
        }

        // ToWelmeTor
        public static Viewport ToWelmeTor(this FulcrumIssueViewpoint viewpoint, string projectID, string issueID)
        {
            if (viewpoint == null) return null;
            var viewport = new Viewport();
            viewport.ID = viewpoint.guid;
            viewport.Backend = "fulcrum";
            viewport.IssueID = issueID;
            viewport.Name = viewpoint.displayName;
            // The snapshot URL points at Fulcrum's BCF 2.1 endpoint. It uses the topic guid from
            // the viewpoint extensions, falling back to issueID when the extensions or that guid
            // are missing.
            viewport.Screenshot = $"{FulcrumHubClient.FulcrumBaseURL}/bcf/2.1/projects/{projectID}/topics/{viewpoint.extensions?.topicGuid ?? issueID}/viewpoints/{viewpoint.guid}/snapshot";
            // The creation time is converted to local time and stored as text in the current
            // culture's format.
            viewport.CreationDate = viewpoint.creationTime.ToLocalTime().ToString();
            viewport.PerspectiveCamera = viewpoint.perspective_camera.ToWelmeTor();
            viewport.ClippingPlanes = viewpoint.clipping_planes.ToWelmeTor();
            return viewport;
        }

        // ToUGC
        public static IssueUGC ToUGC(this FulcrumIssueViewpoint viewpoint)
        {
            // Highlighted elements come from a stored ugc block when it has a HighlightedElements
            // list, copied by JSON round trip. Otherwise they are built from markers, one element
            // per marker that has a point, using the marker guid as ID. With neither source the
            // result is null, while markers that all lack points give a UGC with an empty list.
            if (viewpoint == null) return null;
            if (viewpoint.extensions == null) return null;
            if (viewpoint.extensions.ugc != null && viewpoint.extensions.ugc.HighlightedElements != null) return JsonConvert.DeserializeObject<IssueUGC>(JsonConvert.SerializeObject(viewpoint.extensions.ugc));
            else if (viewpoint.extensions.markers != null && viewpoint.extensions.markers.Count > 0)
            {
                var elements = new List<IssueUGC.UGCElement>();
                foreach (var marker in viewpoint.extensions.markers)
                {
                    if (marker == null || marker.point == null) continue;
                    elements.Add(new IssueUGC.UGCElement()
                    {
                        ID = marker.guid,
                        IfcGuid = marker.point.ifc_guid
                    });
                }
                return new IssueUGC()
                {
                    HighlightedElements = elements
                };
            }

            return null;
        }

        /// <summary>
        /// Maps the 16 keys of Fulcrum's matrix dictionary to cell indices: key k goes to (k mod 4,
        /// k div 4), so the first index runs fastest. For example, "6" maps to (2,1) and "13" maps
        /// to (1,3).
        /// </summary>
        private static Dictionary<string, (int, int)> _mvMatrixMap = new Dictionary<string, (int, int)> {
          {"0", (0, 0)},
          {"1", (1, 0)},
          {"2", (2, 0)},
          {"3", (3, 0)},
          {"4", (0, 1)},
          {"5", (1, 1)},
          {"6", (2, 1)},
          {"7", (3, 1)},
          {"8", (0, 2)},
          {"9", (1, 2)},
          {"10", (2, 2)},
          {"11", (3, 2)},
          {"12", (0, 3)},
          {"13", (1, 3)},
          {"14", (2, 3)},
          {"15", (3, 3)}
        };

        public static Dictionary<string, float> ToFulcrum(this Matrix4 matrix)
        {
            var data = new Dictionary<string, float>();
            // Always emits all 16 keys, one per map entry.
            foreach (var (attr, coords) in _mvMatrixMap) data[attr] = matrix[coords.Item1, coords.Item2];
            return data;
        }

        public static Matrix4 ToWelmeTorMatrix(this Dictionary<string, float> mvMatrix)
        {
            // Fewer than 16 entries, or any key outside "0" to "15", yields identity. Because
            // dictionary keys are unique, more than 16 entries must include an unknown key, so
            // only the exact 16 known keys fill every cell.
            if (mvMatrix.Count < 16) return Matrix4.Identity;
            var matrix = new Matrix4();
            foreach (var (attr, value) in mvMatrix)
            {
                if (!_mvMatrixMap.TryGetValue(attr, out var coords)) return Matrix4.Identity;
                matrix[coords.Item1, coords.Item2] = value;
            }
            return matrix;
        }

        // ToFulcrum
        public static FulcrumIssueViewpoint ToFulcrum(this Viewport viewport, Issue issue, float[] sharedCoordinates = null, byte[] screenshotData = null, string screenshotType = "png")
        {
            if (viewport == null) return null;

            var guid = "";
            // issue is read without a null check, so it must not be null. The pin and the
            // selection both use the IFC guid of the first highlighted element. With no
            // highlighted elements, guid stays empty and no selection is sent.
            if (issue.UGC != null && issue.UGC.HighlightedElements != null && issue.UGC.HighlightedElements.Count > 0) guid = issue.UGC.HighlightedElements[0].IfcGuid;

            // A snapshot is sent only when screenshot bytes are given; they are base64-encoded and
            // tagged with the supplied type.
            string screenshotDataBase64 = screenshotData != null ? Convert.ToBase64String(screenshotData) : null;

            var selection = string.IsNullOrEmpty(guid)
            ? null
            : new List<FulcrumIssueComponent.SubComponent>
            {
                new FulcrumIssueComponent.SubComponent {
                ifc_guid = guid
                }
            };

            var camera = viewport.PerspectiveCamera;
            var fulcrumCamera = ToFulcrum(camera, sharedCoordinates);

            var viewpoint = new FulcrumIssueViewpoint
            {
                comment = "WelmeTor Viewpoint",
                snapshot = string.IsNullOrEmpty(screenshotDataBase64) ? null : new FulcrumIssueSnapshot() { snapshot_data = screenshotDataBase64, snapshot_type = screenshotType },
                perspective_camera = fulcrumCamera,
                clipping_planes = ToFulcrum(viewport.ClippingPlanes, sharedCoordinates),
                components = new FulcrumIssueComponent
                {
                    coloring = new List<FulcrumIssueComponent.Coloring>(),
                    selection = selection,
                    visibility = new FulcrumIssueComponent.Visibility
                    {
                        default_visibility = true,
                        exceptions = new List<FulcrumIssueComponent.SubComponent>(),
                        view_setup_hints = new FulcrumIssueComponent.Hint
                        {
                            spaces_visible = false
                        }
                    }
                },
                extensions = new FulcrumIssueExtensions()
                {
                    markers = new List<Marker>()
                { new Marker()
                  {
                            // With no valid three-element pin, ToFulcrum returns null and the
                            // conditional access leaves the marker point null. Otherwise the pin
                            // is converted as a position and its axes are swapped for Fulcrum.
                            // Each call creates a fresh marker guid.
                            point = issue.PinPosition.ToFulcrum(ifcGuid: guid)?.ProcessPinPosition(false),
                            type = "pin",
                            guid = Guid.NewGuid().ToString()
                  }
                },
                    viewWorldScale = 50,
                    measurements = new FulcrumIssueExtensions.Measurements(),
                    setbacks = new List<Newtonsoft.Json.Linq.JObject>(),
                    xray_mode = false,
                    isolationMode = false,
                    topicGuid = issue.ID,
                    ugc = issue.UGC
                },
                issueGuid = issue.ID,
                createdBy = issue.CreationAuthor
            };
            return viewpoint;
        }

        // ToWelmeTor
        public static Issue ToWelmeTor(this FulcrumIssue fulcrumIssue, string projectID)
        {
            if (fulcrumIssue == null) return null;

            // An issue without elementsEx viewpoints returns right after the base conversion, with
            // no viewports, highlighted elements or pin set here.
            var issue = fulcrumIssue.ToWelmeTorBaseIssue();

            var elementsCount = fulcrumIssue.elementsEx == null ? 0 : fulcrumIssue.elementsEx.Count;
            if (elementsCount <= 0) return issue;

            issue.Viewports = new Viewport[elementsCount];
            for (var i = 0; i < elementsCount; i++)
            {
                // Each Fulcrum viewpoint becomes the viewport at the same index.
                var viewport = fulcrumIssue.elementsEx[i];

                // Viewport
                issue.Viewports[i] = viewport.ToWelmeTor(projectID, issue.ID);
                // Highlighted elements are retried on each viewpoint until one yields a list,
                // since ToUGC returns null for viewpoints without ugc or markers.
                if (issue.UGC == null || issue.UGC.HighlightedElements == null) issue.UGC = viewport.ToUGC();
                if (issue.PinPosition == null)
                {
                    // Any exception here is logged and the loop moves on. The continue statements
                    // also skip to the next viewpoint, so the pin comes from the first viewpoint
                    // whose first marker has a point.
                    try
                    {
                        if (viewport.extensions == null) continue;
                        if (viewport.extensions.markers == null) continue;
                        if (viewport.extensions.markers.Count == 0) continue;
                        var marker = viewport.extensions.markers[0];
                        Logger.LogWarning($"[Issue][ToWelmeTor] Marker: {JsonConvert.SerializeObject(marker)}");
                        if (marker == null) continue;
                        if (marker.point == null) continue;
                        var matrix = Matrix4.Identity;
                        if (viewport.extensions.mvMatrix != null) matrix = viewport.extensions.mvMatrix.ToWelmeTorMatrix();
                        // The marker point is axis-swapped first, then treated as a position, so
                        // it gets the shared transform and the Measurement scale.
                        issue.PinPosition = marker.point.ProcessPinPosition(true).ToWelmeTor(applyScaleAndOffset: true, mvMatrix: matrix);
                    }
                    catch (Exception exception) { Logger.LogWarning($"[Issue][ToWelmeTor] Unable to get pin position. {exception}"); }
                }
            }
            // Without any usable marker, the first viewport's camera position, already converted
            // as a position, becomes the pin.
            if (issue.PinPosition == null && issue.Viewports.Length > 0) // Find from first viewport if pin not avaiable
            {
                var viewport = issue.Viewports[0];
                if (viewport.PerspectiveCamera != null && viewport.PerspectiveCamera.Position != null) issue.PinPosition = viewport.PerspectiveCamera.Position;
            }

            return issue;
        }
    }
}
