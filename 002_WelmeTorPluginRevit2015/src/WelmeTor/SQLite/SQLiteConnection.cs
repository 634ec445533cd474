using System;

namespace WelmeTor.SQLite
{
    /// <summary>
    /// The connection of the vendored sqlite-net, now over the served sqlite-net-pcl.
    /// sqlite-net-pcl maps only its own [PrimaryKey]: a table whose "Id" carries WelmeTor.SQLite.PrimaryKey
    /// is created with sqlite-net's implicit key, which is that same "Id" column.
    /// </summary>
    public class SQLiteConnection : global::SQLite.SQLiteConnection
    {
        public SQLiteConnection(string databasePath, bool storeDateTimeAsTicks = true)
            : base(databasePath, storeDateTimeAsTicks)
        {
        }

        // A read-only connection (the 005 viewer's legacy format converter reads a project's data.vrc so).
        public SQLiteConnection(string databasePath, bool readOnly, bool storeDateTimeAsTicks = true)
            : base(databasePath, readOnly ? global::SQLite.SQLiteOpenFlags.ReadOnly : global::SQLite.SQLiteOpenFlags.ReadWrite | global::SQLite.SQLiteOpenFlags.Create, storeDateTimeAsTicks)
        {
        }

        public new global::SQLite.CreateTableResult CreateTable<T>(global::SQLite.CreateFlags createFlags = global::SQLite.CreateFlags.None)
        {
            if (typeof(T).GetProperty("Id")?.IsDefined(typeof(PrimaryKeyAttribute), true) == true)
                createFlags |= global::SQLite.CreateFlags.ImplicitPK;
            return base.CreateTable<T>(createFlags);
        }
    }
}
