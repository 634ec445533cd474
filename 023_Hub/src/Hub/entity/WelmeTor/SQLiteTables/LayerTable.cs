/*
 * Row mapping for a layer table keyed by name, with integer Visibility and a Data string.
 */
using SQLite;


namespace WelmeTor.Common.Hub.WelmeTor
{
    public class LayerTable
    {
        [PrimaryKey]
        public string Name { get; set; }

        public int Visibility { get; set; }

        public string Data { get; set; }

    }
}
