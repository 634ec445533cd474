/*
 * Represents a cylinder chunk as a radius, a material id, two VeldeVo ids and a list of points.
 * Values live in the inherited property bag. It can be built from values or read from a binary
 * stream, and Write emits the same layout the binary constructor reads.
 */
using System.Collections.Generic;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;

namespace WelmeTor.UnityApp.Bridge
{
    public class BridgeCylinder : BridgeDataChunk
    {
        public BridgeCylinder(float radius,
            int materialId,
            int comType,
            int vectorId)
        {
            // Only the value constructor remaps 1001 to 1000 and 5001 to 1504. The binary
            // constructor keeps whatever was stored.
            if (comType == 1001)
            {
                comType = 1000;
            }

            if (comType == 5001)
            {
                comType = 1504;
            }

            Radius = radius;
            MaterialId = materialId;
            VeldeVoComType = comType;
            VeldeVoVectorId = vectorId;
        }

        /// <summary>
        /// Reads three int32 fields (material, com type, vector id), a float radius, an int32 point
        /// count and then count x/y/z float triples. The field order must match Write.
        /// </summary>
        public BridgeCylinder(BinaryReader br)
        {
            MaterialId = br.ReadInt32();
            VeldeVoComType = br.ReadInt32();
            VeldeVoVectorId = br.ReadInt32();
            Radius = br.ReadSingle();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Points.Add(new Vector3(
                    br.ReadSingle(),
                    br.ReadSingle(),
                    br.ReadSingle()));
            }
        }

        #region prop

        private List<Vector3> _points;
        public List<Vector3> Points
        {
            // On first access the list is stored in the property bag and cached in _points. Both
            // then refer to the same list, so Add calls show up in either.
            get => _points ?? (_points = GetProp<List<Vector3>>(
                    nameof(Points),
                    true,
                    new List<Vector3>()));
            set => _points = SetProp(nameof(Points), value);
        }

        public float Radius
        {
            get => GetProp<float>(nameof(Radius));
            set => SetProp(nameof(Radius), value);
        }

        public int MaterialId
        {
            get => GetProp<int>(nameof(MaterialId));
            set => SetProp(nameof(MaterialId), value);
        }

        #endregion

        /// <summary>
        /// A chunk takes 20 + 12 × points bytes. For example, two points give 44 bytes.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(MaterialId);
            bw.Write(VeldeVoComType);
            bw.Write(VeldeVoVectorId);
            bw.Write(Radius);
            bw.Write(Points.Count);
            foreach (Vector3 p in Points)
            {
                bw.Write(p.x);
                bw.Write(p.y);
                bw.Write(p.z);
            }
        }
    }
}
