/*
 * Key and value string rows, with Key as the primary key.
 */
namespace WelmeTor.Format.Resources
{
    public class MetaTable
    {
        [SQLite.PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
