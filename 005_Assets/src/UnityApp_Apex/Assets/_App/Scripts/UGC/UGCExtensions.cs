/*
 * Builds and converts the user-generated content records: measurements, comments, issues, photos
 * and placed prefabs. The New* methods copy vectors into the records' float fields and stamp props
 * with the app version. The Convert* methods map between comments, issues and photos, and between
 * issues and the HubIssue format. Camera rotation is carried through props as four quaternion
 * components under the CameraRot keys. ConvertIssueToHubIssue reads those keys back, and
 * ConvertHubIssueToIssue and ConvertPhotoToComment are the methods here that write them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelmeTor;
using WelmeTor.Json;

namespace WelmeTor.UnityApp
{
    public static class UGCExtensions
    {
        /// <summary>
        /// Stores points shifted by BIMManager.SceneOffSet rather than in scene coordinates. For
        /// example, an offset of (100,0,50) turns start (1,2,3) into (101,2,53).
        /// </summary>
        public static UGC.Measurement NewMeasurement(Vector3 startPoint, Vector3 endPoint)
        {
            startPoint += BIMManager.SceneOffSet;
            endPoint += BIMManager.SceneOffSet;
            var measure = new UGC.Measurement(){
                x1 = startPoint.x,
                y1 = startPoint.y,
                z1 = startPoint.z,
                x2 = endPoint.x,
                y2 = endPoint.y,
                z2 = endPoint.z,
                props = new Dictionary<string, object>()
                {
                    {"version", Application.version},
                }
            };
            return measure;
        }



        /// <summary>
        /// Position fields stay null when pos is null, and normals are filled only when pos has a
        /// value. The screenshot position is always copied.
        /// </summary>
        public static UGC.Comment NewComment(string _text, string _screenshot, int? _elementId, Vector3? pos, Vector3? normal,
            Vector3 screenshotpos)
        {
            var comment = new UGC.Comment(){
                Text = _text,
                Screenshot = _screenshot,
                ElementId = _elementId,
                x = pos != null ? pos.Value.x : (float?) null,
                y = pos != null ? pos.Value.y : (float?) null,
                z = pos != null ? pos.Value.z : (float?) null,
                nx = pos != null ? normal.Value.x : (float?) null,
                ny = pos != null ? normal.Value.y : (float?) null,
                nz = pos != null ? normal.Value.z : (float?) null,
                sx = screenshotpos.x,
                sy = screenshotpos.y,
                sz = screenshotpos.z,
                props = new Dictionary<string, object>()
                {
                    {"version", Application.version},
                }
            };
            return comment;
        }

        /// <summary>
        /// The comment takes the issue's own props object rather than a new one, so writing the
        /// Issue key here also changes the issue's props. The issue type is kept in that key, since
        /// Comment has no Type field, and ConvertCommentToIssue reads it back.
        /// </summary>
        public static UGC.Comment ConvertIssueToComment(this UGC.Issue issue)
        {            
            var comment = new UGC.Comment()
            {
                Text = issue.Title,
                Screenshot = issue.Screenshot,
                ElementId = issue.ElementId,
                x = issue.x,
                y = issue.y,
                z = issue.z,
                nx = issue.nx,
                ny = issue.ny,
                nz = issue.nz,
                sx = issue.sx,
                sy = issue.sy,
                sz = issue.sz,
                props = issue.props,
            };

            if (!comment.props.ContainsKey("Issue"))
                comment.props.Add("Issue", issue.Type);
            else
                comment.props["Issue"] = issue.Type;
            
            return comment;
        }

        /// <summary>
        /// A photo has no pinned location, so x/y/z and the normal stay null. The camera position
        /// goes into sx/sy/sz.
        /// </summary>
        public static UGC.Comment ConvertPhotoToComment(UGC.Photo photo)
        {
            var comment = new UGC.Comment()
            {
                Text = "",
                Screenshot = photo.Screenshot,
                ElementId = null,
                x = null,
                y = null,
                z = null,
                nx = null,
                ny = null,
                nz = null,
                sx = photo.x,
                sy = photo.y,
                sz = photo.z,
                props = photo.props,
            };

            // The indexer overwrites any existing rotation keys. The props dictionary is the
            // photo's own, so the photo sees these keys too.
            comment.props["CameraRotX"] = (double)photo.rx;
            comment.props["CameraRotY"] = (double)photo.ry;
            comment.props["CameraRotZ"] = (double)photo.rz;
            comment.props["CameraRotW"] = (double)photo.rw;

            return comment;
        }

        /// <summary>
        /// ElementId -1 becomes null. The Type comes from the Issue prop, or "None" when it is
        /// absent. Status is always reset to Open, and props is shared with the comment.
        /// </summary>
        public static UGC.Issue ConvertCommentToIssue(UGC.Comment comment)
        {            
            var issue = new UGC.Issue()
            {
                Title = comment.Text,
                Screenshot = comment.Screenshot,
                ElementId = comment.ElementId == -1 ? null : comment.ElementId,
                x = comment.x,
                y = comment.y,
                z = comment.z,
                nx = comment.nx,
                ny = comment.ny,
                nz = comment.nz,
                sx = comment.sx,
                sy = comment.sy,
                sz = comment.sz,
                props = comment.props,
                Type = comment.props.ContainsKey("Issue") ? comment.props["Issue"].ToString() : "None",
                Status = "Open",
            };
            
            return issue;
        }
        
        /// <summary>
        /// Index 0 and an empty ID mark a new issue. The type is stored both in Type and in the
        /// Issue prop, so a later conversion to a comment keeps it.
        /// </summary>
        public static UGC.Issue NewIssue(string _status, string _title, string _author, DateTime _creation,
            string _type, string _assigned, DateTime _duedate, string _location, string _description,
            string _screenshot, int? _elementId, Vector3? pos, Vector3? normal,
            Vector3 screenshotpos)
        {
            var issue = new UGC.Issue(){
                Index = 0,				
                ID = "",
                Status = _status,
                Title = _title,
                CreationAuthor = _author,
                CreationDate = _creation,
                Type = _type,
                AssignedTo = _assigned,
                DueDate = _duedate,
                Location = _location,
                Description = _description,
                WelmeTorVersion = Application.version,
                Screenshot = _screenshot,
                ElementId = _elementId,
                x = pos != null ? pos.Value.x : (float?)null,
                y = pos != null ? pos.Value.y : (float?)null,
                z = pos != null ? pos.Value.z : (float?)null,
                nx = pos != null ? normal.Value.x : (float?)null,
                ny = pos != null ? normal.Value.y : (float?)null,
                nz = pos != null ? normal.Value.z : (float?)null,
                sx = screenshotpos.x,
                sy = screenshotpos.y,
                sz = screenshotpos.z,
                props = new Dictionary<string, object>()
                {
                    {"version", Application.version},
                    {"Issue", _type},
                }
            };
            return issue;
        }


		public static UGC.Issue ConvertHubIssueToIssue(this HubIssue _hubIssue)
        {
	        //hack to save camera settings as props in issue for now
	        var viewport = _hubIssue.Viewports != null && _hubIssue.Viewports.Count > 0
		        ? _hubIssue.Viewports[0]
		        : null;
	        // Turns the viewport's forward and up vectors into a quaternion. With no viewport it
	        // uses identity, which ConvertIssueToHubIssue turns back into forward (0,0,1) and up
	        // (0,1,0).
	        var camRot = viewport != null
		        ? Quaternion.LookRotation(viewport.PerspectiveCamera.CamForward,
			        viewport.PerspectiveCamera.CamUp)
		        : Quaternion.identity;            
            // Only the first viewport and first highlighted element are used. The pin normal
            // defaults to zero when the PinNormal extension is missing, and the camera position
            // defaults to the origin when there is no viewport.
            var issue = new UGC.Issue(){
                Index = _hubIssue.Index,				
                ID = _hubIssue.ID,
                Status = _hubIssue.Status,
                Title = _hubIssue.Title,
                CreationAuthor = _hubIssue.CreationAuthor,
                CreationDate = _hubIssue.CreationDate,
                Type = _hubIssue.Type,
                AssignedTo = _hubIssue.AssignedTo,
                DueDate = _hubIssue.DueDate,
                WelmeTorVersion = _hubIssue.WelmeTorVersion,
                Location = _hubIssue.Location,
                Description = _hubIssue.Description,
                Screenshot = viewport != null ? viewport.Screenshot : "",
                ElementId = _hubIssue.UGC != null && _hubIssue.UGC.HighlightedElements != null && _hubIssue.UGC.HighlightedElements.Count > 0 && _hubIssue.UGC.HighlightedElements[0].GetElementID() != -1 ? _hubIssue.UGC.HighlightedElements[0].GetElementID() : (int?) null,
                x = _hubIssue.TagPosition.x,
                y = _hubIssue.TagPosition.y,
                z = _hubIssue.TagPosition.z,
                nx = _hubIssue.Extensions != null && _hubIssue.Extensions.ContainsKey("PinNormal") ? _hubIssue.Extensions["PinNormal"].AsArray.AsVector3.X : 0,
                ny = _hubIssue.Extensions != null && _hubIssue.Extensions.ContainsKey("PinNormal") ? _hubIssue.Extensions["PinNormal"].AsArray.AsVector3.Y : 0,
                nz = _hubIssue.Extensions != null && _hubIssue.Extensions.ContainsKey("PinNormal") ? _hubIssue.Extensions["PinNormal"].AsArray.AsVector3.Z : 0,
                sx = viewport != null ? viewport.PerspectiveCamera.CamPosition[0] : 0f,
                sy = viewport != null ? viewport.PerspectiveCamera.CamPosition[1] : 0f,
                sz = viewport != null ? viewport.PerspectiveCamera.CamPosition[2] : 0f,
                props = new Dictionary<string, object>()
                {
                    {"version", Application.version},
                    {"CameraRotX", (double)camRot.x},
                    {"CameraRotY", (double)camRot.y},
                    {"CameraRotZ", (double)camRot.z},
                    {"CameraRotW", (double)camRot.w},
                    {"Issue", _hubIssue.Type},
                }
            };
            return issue;
        }

        /// <summary>
        /// Reverses ConvertHubIssueToIssue. The issue's props must contain all four CameraRot keys,
        /// because each one is read by indexer and parsed as a float.
        /// </summary>
        public static HubIssue ConvertIssueToHubIssue(this UGC.Issue _issue)
        {
	        var centerOffset = BIMManager.SceneOffSet; // default to sceneoffset
	        HubIssue hubIssue = new HubIssue()
	        {
		        Index = _issue.Index,
		        ID = _issue.ID,
		        Status = _issue.Status,
		        Title = _issue.Title,
		        CreationAuthor = _issue.CreationAuthor,
		        CreationDate = _issue.CreationDate,
		        Type = _issue.Type,
		        AssignedTo = _issue.AssignedTo,
		        DueDate = _issue.DueDate,
		        WelmeTorVersion = _issue.WelmeTorVersion,
		        Location = _issue.Location,
		        Description = _issue.Description,
	        };
	        
	        //keep only one screenshot in viewports, use first entry
	        hubIssue.Viewports.Add(new ViewPoint());
	        hubIssue.Viewports[0].Screenshot = _issue.Screenshot;

	        var worldpos = new Vector3(_issue.sx, _issue.sy, _issue.sz);
	        var world_rot = new Quaternion(float.Parse(_issue.props["CameraRotX"].ToString()),
		        float.Parse(_issue.props["CameraRotY"].ToString()), float.Parse(_issue.props["CameraRotZ"].ToString()),
		        float.Parse(_issue.props["CameraRotW"].ToString()));
	        // Rebuilds the forward and up vectors from the stored quaternion, the same pair that
	        // LookRotation consumed on import.
	        var forward = world_rot * Vector3.forward;
	        var up = world_rot * Vector3.up;
	        hubIssue.Viewports[0].PerspectiveCamera = new HubCamera();
	        hubIssue.Viewports[0].PerspectiveCamera.CamPosition = worldpos;
	        hubIssue.Viewports[0].PerspectiveCamera.CamForward = forward;
	        hubIssue.Viewports[0].PerspectiveCamera.CamUp = up;
	        hubIssue.Viewports[0].ClippingPlanes = _issue.ClippingPlanes;
	        // If the issue has no pinned position, the tag is placed at the camera position
	        // instead.
	        hubIssue.TagPosition = _issue.x != null ? new Vector3((float)_issue.x, (float)_issue.y, (float)_issue.z) : new Vector3(_issue.sx, _issue.sy, _issue.sz);
	        hubIssue.Extensions = new JsonObject();
	        hubIssue.Extensions["ModelType"] = new JsonValue(GlobalData.Manifest?.Source.Type.ToString());
	        hubIssue.Extensions["Measurement"] = new JsonValue((float)HttpClientHub.MeasurementSystem);
	        
	        //Save transformation info for loading issues after model recreates
	        hubIssue.Extensions["TransformMatrix"] = new JsonValue(HttpClientHub.GetTransformationMatrix);
	        hubIssue.Extensions["InverseMatrix"] = new JsonValue(HttpClientHub.GetInverseMatrix);	        
	        hubIssue.Extensions["CenterOffset"] = new JsonArray()
	        {
		        new JsonValue(centerOffset.x),
		        new JsonValue(centerOffset.y),
		        new JsonValue(centerOffset.z)
	        };
            // PinNormal is written only when nx has a value. Import then falls back to a zero
            // normal.
            if (_issue.nx.HasValue)
            {
                hubIssue.Extensions["PinNormal"] = new JsonArray()
	            {
		            new JsonValue(_issue.nx.Value),
		            new JsonValue(_issue.ny.Value),
		            new JsonValue(_issue.nz.Value),
	            };
            }            
            return hubIssue;
        }

        /// <summary>
        /// Keeps the camera rotation as raw quaternion components. ConvertPhotoToComment later
        /// moves them into the CameraRot props.
        /// </summary>
        public static UGC.Photo NewPhoto(string _screenshot, Vector3 pos, Quaternion rot)
        {
            var photo = new UGC.Photo(){
                Screenshot = _screenshot,
                x = pos.x,
                y = pos.y,
                z = pos.z,
                rx = rot.x,
                ry = rot.y,
                rz = rot.z,
                rw = rot.w,
                props = new Dictionary<string, object>()
                {
                    {"version", Application.version},
                }
            };
            return photo;
        }
        
        /// <summary>
        /// Copies the prefab spec, position, Y rotation, scale multiplier and X/Y repeat counts as
        /// given, with no checks, and stamps the app version.
        /// </summary>
        public static UGC.PlacedPrefab NewPlacedPrefab(string prefabSpecString, Vector3 pos, float rotationY, float scaleMul, int repX, int repY)
        {
            var prefab = new UGC.PlacedPrefab()
            {
                Prefab = prefabSpecString,
                x = pos.x,
                y = pos.y,
                z = pos.z,
                rotY = rotationY,
                scale = scaleMul,
                repeatX = repX,
                repeatY = repY,
                props = new Dictionary<string, object>()
                {
                    { "version", Application.version },
                }
            };

            return prefab;
        }
    }
}
