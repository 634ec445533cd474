namespace WelmeTor.SQLite {
    [global::System.Flags]
    public enum CreateFlags {
        None = 0,
        ImplicitPK = 0x1,    // create a primary key for field called 'Id' (Orm.ImplicitPkName)
        ImplicitIndex = 0x2,    // create an index for fields ending in 'Id' (Orm.ImplicitIndexSuffix)
        /// <summary>
        /// Equals ImplicitPK | ImplicitIndex (0x1 | 0x2 = 0x3); update it if either bit changes.
        /// </summary>
        AllImplicit = 0x3,    // do both above

        AutoIncPK = 0x4,    // force PK field to be auto inc
        FullTextSearch3 = 0x100,  // create virtual table using FTS3
        FullTextSearch4 = 0x200   // create virtual table using FTS4
    }
}
