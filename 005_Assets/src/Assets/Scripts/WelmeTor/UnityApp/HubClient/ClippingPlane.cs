/*
 * JSON model of a section plane. Only Location and Direction, three doubles each, are serialized,
 * and the Vector3 properties convert to and from them for Unity code.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ClippingPlane
    {
        /// <summary>
        /// These private component accessors index Location directly and need at least three
        /// elements, which the default array has.
        /// </summary>
        double PosX
        {
            get { return Location[0]; }
            set { Location[0] = value; }
        }

        double PosY
        {
            get { return Location[1]; }
            set { Location[1] = value; }
        }

        double PosZ
        {
            get { return Location[2]; }
            set { Location[2] = value; }
        }

        /// <summary>
        /// On read, each double is narrowed to float; on write, the float components are stored
        /// back as doubles. The property is not in the JSON, because only JsonProperty members are
        /// opted in.
        /// </summary>
        public Vector3 planePos
        {
            get { return new Vector3((float)PosX, (float)PosY, (float)PosZ); }
            set
            {
                PosX = value.x;
                PosY = value.y;
                PosZ = value.z;
            }
        }

        double DirX
        {
            get { return Direction[0]; }
            set { Direction[0] = value; }
        }

        double DirY
        {
            get { return Direction[1]; }
            set { Direction[1] = value; }
        }

        double DirZ
        {
            get { return Direction[2]; }
            set { Direction[2] = value; }
        }

        /// <summary>
        /// Converts Direction in the same way; the vector is stored as given, without
        /// normalization.
        /// </summary>
        public Vector3 planeDir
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
        public double[] Location = new double[3];

        [JsonProperty]
        public double[] Direction = new double[3];
    }
}
