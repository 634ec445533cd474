// Stand-in for UMod's runtime library (UMod.Shared.ModIdentity): which loaded mod an object belongs to.
using System;

namespace UMod.Shared
{
    [Serializable]
    public sealed class ModIdentity
    {
        [UnityEngine.SerializeField]
        private string modName;
        [UnityEngine.SerializeField]
        private string modGuid;

        // For the serializer: a mod object's copy keeps its identity (the mod's objects are destroyed when it unloads).
        private ModIdentity() { }

        public ModIdentity(string modName, string modGuid)
        {
            this.modName = modName;
            this.modGuid = modGuid;
        }

        public string ModName => modName;
        public string ModGuid => modGuid;

        public override bool Equals(object obj) => obj is ModIdentity other && other.modGuid == modGuid;
        public override int GetHashCode() => modGuid == null ? 0 : modGuid.GetHashCode();
        public override string ToString() => string.Format("{0} ({1})", modName, modGuid);
    }
}
