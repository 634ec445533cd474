// Stand-in for Trivial.CodeSecurity (the asset's code security library): one list of restricted names.
using System;
using System.Collections.Generic;

namespace Trivial.CodeSecurity
{
    [Serializable]
    public sealed class CodeSecurityRestrictionsEntry
    {
        public List<string> restrictedNames = new List<string>();
    }
}
