/*
 * Represents a point light chunk holding a position and two VeldeVo ids. It can be read from and
 * written to a binary stream in the same field order.
 */
using UnityEngine;
using WelmeTor.UnityApp.Bridge;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;

namespace WelmeTor.UnityApp.Bridge
{
    public class BridgeLight : BridgeDataChunk
    {
        public BridgeLight(Vector3 position, int veldeVoComType,
            int veldeVoVectorId)
        {
            Position = position;
            VeldeVoComType = veldeVoComType;
            VeldeVoVectorId = veldeVoVectorId;
        }

        /// <summary>
        /// Layout is two int32 ids followed by x, y and z floats, which is 20 bytes, with no
        /// material id unlike the cylinder chunk.
        /// </summary>
        public BridgeLight(BinaryReader br)
        {
            VeldeVoComType = br.ReadInt32();
            VeldeVoVectorId = br.ReadInt32();
            Position = new Vector3(
                br.ReadSingle(),
                br.ReadSingle(),
                br.ReadSingle());
        }

        #region Prop

        public Vector3 Position
        {
            // An unset position reads as Vector3.zero.
            get => GetProp<Vector3>(nameof(Position));
            set => SetProp(nameof(Position), value);
        }

        #endregion

        public void Write(BinaryWriter bw)
        {
            bw.Write(VeldeVoComType);
            bw.Write(VeldeVoVectorId);
            bw.Write(Position.x);
            bw.Write(Position.y);
            bw.Write(Position.z);
        }
    }
}
