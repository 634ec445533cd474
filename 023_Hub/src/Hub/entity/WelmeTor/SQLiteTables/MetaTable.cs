/*
 * Key-value row mapping with a text primary key and text value.
 */
using SQLite;


namespace WelmeTor.Common.Hub.WelmeTor
{
    public class MetaTable
    {        
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }   
    }
}
