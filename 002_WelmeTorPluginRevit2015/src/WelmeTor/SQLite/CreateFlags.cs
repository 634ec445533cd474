/*
 * Bit flags for table creation that can be combined; AllImplicit equals ImplicitPK plus
 * ImplicitIndex (1 | 2 = 3).
 */
using System;

namespace WelmeTor.SQLite
{
    [Flags]
    public enum CreateFlags
    {
        None = 0,
        ImplicitPK = 1,
        ImplicitIndex = 2,
        AllImplicit = 3,
        AutoIncPK = 4,
        FullTextSearch3 = 256,
        FullTextSearch4 = 512,
    }
}
