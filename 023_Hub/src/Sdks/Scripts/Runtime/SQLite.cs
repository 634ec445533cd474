/*
 * Flag and option enums for opening SQLite databases, creating tables and reporting table changes;
 * the Flags enums combine with bitwise OR.
 */
using System;

namespace SQLite
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 0x00000001,
        ReadWrite = 0x00000002,
        Create = 0x00000004,
        NoMutex = 0x00008000,
        FullMutex = 0x00010000,
        SharedCache = 0x00020000,
        PrivateCache = 0x00040000,
        ProtectionComplete = 0x00100000,
        ProtectionCompleteUnlessOpen = 0x00200000,
        /// <summary>
        /// This value is 0x00100000 | 0x00200000, so it shares bits with the two Protection values
        /// above and is not an independent flag.
        /// </summary>
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }

    [Flags]
    public enum CreateFlags
    {
        None = 0x000,

        ImplicitPK = 0x001,

        ImplicitIndex = 0x002,

        /// <summary>
        /// Equals ImplicitPK | ImplicitIndex, since 1 | 2 = 3.
        /// </summary>
        AllImplicit = 0x003,

        AutoIncPK = 0x004,

        FullTextSearch3 = 0x100,

        FullTextSearch4 = 0x200
    }

    public enum CreateTableResult
    {
        Created = 0,
        Migrated = 1
    }

    public enum NotifyTableChangedAction
    {
        Insert = 0,
        Update = 1,
        Delete = 2
    }
}
