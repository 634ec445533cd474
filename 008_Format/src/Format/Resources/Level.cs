/*
 * A building level with an elevation and a project elevation, copied field for field to and from a
 * database row keyed by the integer Id. Both conversions replace an empty Guid with a new one.
 */
using Newtonsoft.Json;
using System;

namespace WelmeTor.Format.Resources
{
    public class Level
    {
        public Guid Guid;
        public Guid ProjectId;
        public int Id;
        public int SourceId;
        public string Name;
        public float Elevation;
        public float ProjectElevation;

        /// <summary>
        /// Only Guid is set here. Name stays null and the numeric fields stay zero until assigned.
        /// </summary>
        public Level()
        {
            Guid = Guid.NewGuid();
        }

        public Level(Guid projectId)
        {
            Guid = Guid.NewGuid();
            ProjectId = projectId;
        }

        internal LevelTable ToLevelTable()
        {
            return new LevelTable
            {
                Guid = Guid == Guid.Empty ? Guid.NewGuid() : Guid,
                Id = Id,
                ProjectId = ProjectId,
                SourceId = SourceId,
                Name = Name,
                Elevation = Elevation,
                ProjectElevation = ProjectElevation
            };
        }
    }    
    public class LevelTable
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public Guid ProjectId { get; set; }
        public int SourceId { get; set; }
        public string Name { get; set; }
        public float Elevation { get; set; }
        public float ProjectElevation { get; set; }

        internal Level ToLevel()
        {
            return new Level
            { 
                Id = Id,
                Guid = Guid == Guid.Empty ? Guid.NewGuid() : Guid,
                ProjectId = ProjectId,
                SourceId = SourceId,
                Name = Name,
                Elevation = Elevation,
                ProjectElevation = ProjectElevation
            };
        }
    }
}
