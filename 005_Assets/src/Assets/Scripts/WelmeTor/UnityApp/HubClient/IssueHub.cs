/*
 * Data models for hub issues. HubIssue is handled by Newtonsoft.Json with opt-in members, so only
 * fields marked JsonProperty are serialized, and TagPosition exposes the three-element PinPosition
 * array as a Unity Vector3. IssueRequest mirrors a paged issue listing: count, limit, offset and
 * results.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using WelmeTor.Json;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class IssueHubRefreshToken
    {
        public string RefreshToken;
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class HubIssue
    {
        [JsonProperty]
        public int Index;

        [JsonProperty]
        public string ID;

        [JsonProperty]
        public string Status;

        [JsonProperty]
        public string Title;

        [JsonProperty]
        public string CreationAuthor;

        [JsonProperty]
        public DateTime CreationDate;

        [JsonProperty]
        public string Type;

        [JsonProperty] 
        public string AssignedTo;
        
        [JsonProperty] 
        public DateTime DueDate;
        
        [JsonProperty]
        public string WelmeTorVersion;

        /* PIN POSITION */
        double PosX
        {
            get { return PinPosition[0]; }
            set { PinPosition[0] = value; }
        }

        double PosY
        {
            get { return PinPosition[1]; }
            set { PinPosition[1] = value; }
        }

        double PosZ
        {
            get { return PinPosition[2]; }
            set { PinPosition[2] = value; }
        }

        /// <summary>
        /// Reads PinPosition as floats and writes the float components back as doubles; PinPosition
        /// must hold at least three values, as its default does. Only PinPosition appears in the
        /// JSON.
        /// </summary>
        public Vector3 TagPosition
        {
            get { return new Vector3((float)PosX, (float)PosY, (float)PosZ); }
            set
            {
                PosX = value.x;
                PosY = value.y;
                PosZ = value.z;
            }
        }

        [JsonProperty]
        public string Location;

        /// <summary>
        /// PinPosition and Viewports start non-null, so a new issue can be filled in without
        /// allocating them.
        /// </summary>
        [JsonProperty]
        public double[] PinPosition = new double[3];

        [JsonProperty]
        public string Description;

        [JsonProperty]
        public List<ViewPoint> Viewports = new List<ViewPoint>();

        [JsonProperty]
        public HubUGC UGC;

        [JsonProperty]
        public JsonObject Extensions;
    }

    /// <summary>
    /// The fields are readonly and no constructor sets them, so in code they keep 0 and an empty
    /// list.
    /// </summary>
    public class IssueRequest
    {
        public readonly int Count;

        public readonly int Limit;

        public readonly int Offset;

        public readonly List<HubIssue> Results = new List<HubIssue>();
    }
}
