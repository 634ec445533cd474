/*
 * Row shape read by ParseViewports: a Guid key and Data JSON holding the view's name, vectors and
 * clipping planes.
 */
using SQLite;


namespace WelmeTor.Common.Hub.WelmeTor
{
    public class ViewportTable
    {
        [PrimaryKey]
        public System.Guid Id { get; set; }

        public string Name { get; set; }        

        public string Data { get; set; }
        
    }
}
