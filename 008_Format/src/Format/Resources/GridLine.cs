/*
 * Maps a grid line, a named segment between two 3D points tied to a project, to and from a
 * database row. The row's Data column holds the whole object as JSON. Both directions put a
 * non-empty Guid in place of an empty one.
 */
using Newtonsoft.Json;
using System;
using WelmeTor.Format.Resources.Geometry;

namespace WelmeTor.Format.Resources
{
    public class GridLineTable
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public Guid ProjectId { get; set; }
        public string Data { get; set; }

        public GridLine ToGridLine()
        {
            var gridLine = JsonConvert.DeserializeObject<GridLine>(Data);
            // The parameterless constructor already draws a fresh Guid, but an explicit empty Guid
            // in the JSON overwrites it, so it is replaced here.
            if (gridLine.Guid == Guid.Empty)
                gridLine.Guid = Guid.NewGuid();
            return gridLine;
        }
    }

    public class GridLine
    {
        public Guid Guid;
        public Guid ProjectId;
        public int Id;
        public string Name;
        public Vector3 End1;
        public Vector3 End2;

        public GridLine()
        {
            Guid = Guid.NewGuid();
            ProjectId = Guid.Empty;
            Id = -1;
            Name = "None";
            End1 = new Vector3(0, 0, 0);
            End2 = new Vector3(0, 0, 0);
        }

        public GridLine(Guid projectId)
        {
            Guid = Guid.NewGuid();
            ProjectId = projectId;
            Id = -1;
            Name = "None";
            End1 = new Vector3(0, 0, 0);
            End2 = new Vector3(0, 0, 0);
        }

        /// <summary>
        /// An empty Guid is swapped for a new one only in the row's Guid column. This object, and
        /// the JSON written to Data, keep the empty value.
        /// </summary>
        internal GridLineTable ToGridLineTable()
        {
            return new GridLineTable
            {
                Guid = Guid == Guid.Empty ? Guid.NewGuid() : Guid,
                ProjectId = ProjectId,
                Id = Id,
                Data = JsonConvert.SerializeObject(this)
            };
        }
    }
}
