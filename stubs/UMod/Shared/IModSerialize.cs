// Stand-in for UMod's runtime library (UMod.Shared.IModSerialize): a piece of a mod file that writes and reads itself.
using System.IO;

namespace UMod.Shared
{
    public interface IModSerialize
    {
        void OnModSerialize(BinaryWriter stream);

        void OnModDeserialize(BinaryReader stream);
    }
}
