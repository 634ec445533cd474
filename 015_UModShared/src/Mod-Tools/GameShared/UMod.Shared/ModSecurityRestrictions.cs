/*
 * Wraps a CodeSecurityRestrictions object in a mod scriptable asset so Unity can store it. It
 * exposes the four reference entries and converts implicitly to the wrapped object.
 */
using System;
using Trivial.CodeSecurity;

namespace UMod.Shared
{
    [Serializable]
    [ModScriptableAssetName("ModToolsSecurityRestrictions")]
    public class ModSecurityRestrictions : ModScriptableAsset<ModSecurityRestrictions>
    {
        [UnityEngine.SerializeField]
        private CodeSecurityRestrictions securityRestrictions = new CodeSecurityRestrictions();

        public CodeSecurityRestrictionsEntry AssemblyReferences { get { return securityRestrictions.AssemblyReferences; } }
        public CodeSecurityRestrictionsEntry NamespaceReferences { get { return securityRestrictions.NamespaceReferences; } }
        public CodeSecurityRestrictionsEntry TypeReferences { get { return securityRestrictions.TypeReferences; } }
        public CodeSecurityRestrictionsEntry MemberReferences { get { return securityRestrictions.MemberReferences; } }

        /// <summary>
        /// Returns the wrapped instance itself rather than a copy, so changes made through the
        /// result affect this asset. A null asset converts to null.
        /// </summary>
        public static implicit operator CodeSecurityRestrictions(ModSecurityRestrictions restrictions)
        {
            if (restrictions == null) return null;
            return restrictions.securityRestrictions;
        }
    }
}
