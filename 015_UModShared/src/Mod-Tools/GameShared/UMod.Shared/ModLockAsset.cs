/*
 * Stores an optional lock that ties mod content to a company name, game name, game version and
 * GUID, kept both as a Unity-serialized asset and in a compact binary form. The constructor with
 * values derives a flag set from which strings are non-empty. Those flags then decide which fields
 * IsLockedTo compares and which fields OnModSerialize writes and OnModDeserialize reads.
 * ModLockAsset holds one ModLockInfo and passes lock checks straight to it.
 */
using Trivial.CodeSecurity;
using System;
using System.IO;

namespace UMod.Shared
{
    [Serializable]
    [ModScriptableAssetName("ModToolsGameLock")]
    internal sealed class ModLockAsset : ModScriptableAsset<ModLockAsset>
    {
        /// <summary>
        /// Unity serializes it but hides it in the inspector. It starts as an empty lock whose
        /// flags are zero, so IsLockedTo returns true until another ModLockInfo is assigned.
        /// </summary>
        [UnityEngine.SerializeField, UnityEngine.HideInInspector]
        private ModLockInfo lockInfo = new ModLockInfo();

        /// <summary>
        /// The lock information container.
        /// </summary>
        public ModLockInfo LockInfo { get { return lockInfo; } internal set { lockInfo = value; } }

        public bool IsLockedTo(ModLockInfo otherLock)
        {
            return lockInfo.IsLockedTo(otherLock);
        }
    }

    [Serializable]
    internal sealed class ModLockInfo : IModSerialize
    {
        [UnityEngine.SerializeField, UnityEngine.HideInInspector]
        private string companyName = string.Empty;

        [UnityEngine.SerializeField, UnityEngine.HideInInspector]
        private string gameName = string.Empty;

        [UnityEngine.SerializeField, UnityEngine.HideInInspector]
        private string gameVersion = string.Empty;

        [UnityEngine.SerializeField, UnityEngine.HideInInspector]
        private string guid = string.Empty;

        /// <summary>
        /// Bit set of which of the four strings take part in the lock; zero means no field is
        /// checked or written.
        /// </summary>
        [UnityEngine.SerializeField, UnityEngine.HideInInspector]
        private ModLockFlags lockFlags = 0;

        public string CompanyName { get { return companyName; } }
        public string GameName { get { return gameName; } }
        public string GameVersion { get { return gameVersion; } }
        
        /// <summary>
        /// Flags the type of lock initialized by this container.
        /// </summary>
        [Flags]
        private enum ModLockFlags
        {
            ComanyName = 1,
            GameName = 1 << 1,
            GameVersion = 1 << 2,
            GUID = 1 << 3
        }

        internal ModLockInfo() {  }
        /// <summary>
        /// Flags are computed here, after all four fields are set, and otherwise only come from
        /// OnModDeserialize.
        /// </summary>
        internal ModLockInfo(string companyName, string gameName, string gameVersion, string guid)
        {
            this.companyName = companyName;
            this.gameName = gameName;
            this.gameVersion = gameVersion;
            this.guid = guid;
            UpdateLockFlags();
        }

        /// <summary>
        /// Writes the flags as an Int32, then only the flagged strings in the fixed order company,
        /// game, version, GUID. With flags 5 (company and version), the stream holds 5,
        /// companyName, gameVersion.
        /// </summary>
        public void OnModSerialize(BinaryWriter writer)
        {
            writer.Write((int)lockFlags);
            if ((lockFlags & ModLockFlags.ComanyName) != 0) writer.Write(companyName);
            if ((lockFlags & ModLockFlags.GameName) != 0) writer.Write(gameName);
            if ((lockFlags & ModLockFlags.GameVersion) != 0) writer.Write(gameVersion);
            if ((lockFlags & ModLockFlags.GUID) != 0) writer.Write(guid);
        }
        /// <summary>
        /// Must mirror OnModSerialize exactly: it reads the flags first, then only the flagged
        /// strings in the same order. Fields whose flag is clear keep their current values.
        /// </summary>
        public void OnModDeserialize(BinaryReader reader)
        {
            lockFlags = (ModLockFlags)reader.ReadInt32();
            if ((lockFlags & ModLockFlags.ComanyName) != 0) companyName = reader.ReadString();
            if ((lockFlags & ModLockFlags.GameName) != 0) gameName = reader.ReadString();
            if ((lockFlags & ModLockFlags.GameVersion) != 0) gameVersion = reader.ReadString();
            if ((lockFlags & ModLockFlags.GUID) != 0) guid = reader.ReadString();
        }
        public override string ToString()
        {
            return string.Format("ModLockInfo(Company = {0}, Game = {1}, Version = {2}, GUID = {3})", companyName, gameName, gameVersion, guid);
        }

        /// <summary>
        /// Checks if the lock has any data assigned to it and does a compare comparison.
        /// </summary>
        /// <param name="otherLock">The lock to compare against.</param>
        /// <returns>True of the lock pass the comparison or false is something failed the comparison</returns>
        public bool IsLockedTo(ModLockInfo otherLock)
        {
            // Only this lock's flags are consulted, so fields set on otherLock but not here are
            // ignored. With no flags set, the method returns true without touching otherLock.
            // Comparisons are ordinal and case-sensitive.
            if ((lockFlags & ModLockFlags.ComanyName) != 0)
                if (companyName != otherLock.companyName) return false;

            if ((lockFlags & ModLockFlags.GameName) != 0)
                if (gameName != otherLock.gameName) return false;

            if ((lockFlags & ModLockFlags.GameVersion) != 0)
                if (gameVersion != otherLock.gameVersion) return false;

            if ((lockFlags & ModLockFlags.GUID) != 0)
                if (guid != otherLock.guid) return false;

            return true;
        }

        private void UpdateLockFlags()
        {
            // Rebuilds the flags from zero, and each non-null, non-empty field sets its bit. With
            // company and version set and the others empty, the result is 1 | 4 = 5.
            lockFlags = 0;
            if (!string.IsNullOrEmpty(companyName)) lockFlags |= ModLockFlags.ComanyName;
            if (!string.IsNullOrEmpty(gameName)) lockFlags |= ModLockFlags.GameName;
            if (!string.IsNullOrEmpty(gameVersion)) lockFlags |= ModLockFlags.GameVersion;
            if (!string.IsNullOrEmpty(guid)) lockFlags |= ModLockFlags.GUID;
        }
    }
}
