/*
 * JSON models for an issue viewpoint: a perspective camera, screenshots, clipping planes and
 * free-form extensions. Only JsonProperty members are serialized. HubCamera stores position, up
 * and forward as three-element double arrays and offers Vector3 properties that narrow to float on
 * read and widen back on write, so Unity code works with vectors while the JSON keeps double
 * arrays.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using WelmeTor.Json;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ViewPoint
    {
        [JsonProperty]
        public string ID;

        [JsonProperty]
        public string IssueID;

        /* CAMERA */
        [JsonProperty]
        public HubCamera PerspectiveCamera;

        [JsonProperty]
        public string Screenshot;

        /// <summary>
        /// AdditionalScreenshots and ClippingPlanes start as empty objects, so they are non-null on
        /// a new viewpoint; PerspectiveCamera and Extensions start as null.
        /// </summary>
        [JsonProperty]
        public HubAdditionalSS AdditionalScreenshots = new HubAdditionalSS();

        [JsonProperty]
        public JsonObject Extensions;

        [JsonProperty]
        public List<ClippingPlane> ClippingPlanes = new List<ClippingPlane>();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class HubCamera
    {
        double PosX
        {
            get { return Position[0]; }
            set { Position[0] = value; }
        }

        double PosY
        {
            get { return Position[1]; }
            set { Position[1] = value; }
        }

        double PosZ
        {
            get { return Position[2]; }
            set { Position[2] = value; }
        }

        /// <summary>
        /// Reads and writes Position through the private component accessors, which need at least
        /// three elements, as the default array has.
        /// </summary>
        public Vector3 CamPosition
        {
            get { return new Vector3((float)PosX, (float)PosY, (float)PosZ); }
            set
            {
                PosX = value.x;
                PosY = value.y;
                PosZ = value.z;
            }
        }
        
        double UpX
        {
            get { return Up[0]; }
            set { Up[0] = value; }
        }

        double UpY
        {
            get { return Up[1]; }
            set { Up[1] = value; }
        }

        double UpZ
        {
            get { return Up[2]; }
            set { Up[2] = value; }
        }

        /// <summary>
        /// The same conversion, applied to Up.
        /// </summary>
        public Vector3 CamUp
        {
            get { return new Vector3((float)UpX, (float)UpY, (float)UpZ); }
            set
            {
                UpX = value.x;
                UpY = value.y;
                UpZ = value.z;
            }
        }
        
        double DirX
        {
            get { return Forward[0]; }
            set { Forward[0] = value; }
        }

        double DirY
        {
            get { return Forward[1]; }
            set { Forward[1] = value; }
        }

        double DirZ
        {
            get { return Forward[2]; }
            set { Forward[2] = value; }
        }

        /// <summary>
        /// The same conversion, applied to Forward; no normalization is done, so the vector is
        /// stored exactly as given.
        /// </summary>
        public Vector3 CamForward
        {
            get { return new Vector3((float)DirX, (float)DirY, (float)DirZ); }
            set
            {
                DirX = value.x;
                DirY = value.y;
                DirZ = value.z;
            }
        }

        [JsonProperty]
        public double[] Position = new double[3];

        [JsonProperty]
        public double[] Up = new double[3];
        [JsonProperty]
        public double[] Forward = new double[3];

        /// <summary>
        /// Stored as given; no unit conversion is done here.
        /// </summary>
        [JsonProperty]
        public double FieldOfView;
    }



}
