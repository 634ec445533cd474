/*
 * Row shape for GridLineTable queries: an integer key and Data JSON holding Name, End1 and End2.
 */
using SQLite;


namespace WelmeTor.Common.Hub.WelmeTor
{
    public class GridLineTable
    {
        /// <summary>
        /// database primary keyS.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public string Data { get; set; }
    }
}
