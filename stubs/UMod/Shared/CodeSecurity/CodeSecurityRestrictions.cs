// Stand-in for Trivial.CodeSecurity (the asset's code security library): the references a mod's code may not make.
using System;
using UnityEngine;

namespace Trivial.CodeSecurity
{
    [Serializable]
    public sealed class CodeSecurityRestrictions
    {
        [SerializeField] private CodeSecurityRestrictionsEntry assemblyReferences = new CodeSecurityRestrictionsEntry();
        [SerializeField] private CodeSecurityRestrictionsEntry namespaceReferences = new CodeSecurityRestrictionsEntry();
        [SerializeField] private CodeSecurityRestrictionsEntry typeReferences = new CodeSecurityRestrictionsEntry();
        [SerializeField] private CodeSecurityRestrictionsEntry memberReferences = new CodeSecurityRestrictionsEntry();

        public CodeSecurityRestrictionsEntry AssemblyReferences => assemblyReferences;
        public CodeSecurityRestrictionsEntry NamespaceReferences => namespaceReferences;
        public CodeSecurityRestrictionsEntry TypeReferences => typeReferences;
        public CodeSecurityRestrictionsEntry MemberReferences => memberReferences;
    }
}
