using System;

namespace WelmeTor.SQLite
{
    /// <summary>Marks a table's key (see SQLiteConnection.CreateTable).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }
}
