/*
 * Row mapping for a level table: integer key, source ID, name, and Elevation and ProjectElevation
 * stored as doubles.
 */
using SQLite;


namespace WelmeTor.Common.Hub.WelmeTor
{
    public class LevelTable
    {
        /// <summary>
        /// database primary keyS.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public string SourceId { get; set; }

        public string Name { get; set; }

        public double Elevation { get; set; }

        public double ProjectElevation { get; set; }
    }
}
