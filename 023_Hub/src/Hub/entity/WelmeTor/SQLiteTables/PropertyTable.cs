using SQLite;


namespace WelmeTor.Common.Hub.WelmeTor
{
    /// <summary>
    /// ParseProperties reads Parameters as JSON whose values are string-to-string maps. ResourceId
    /// becomes ExternalId.
    /// </summary>
    public class PropertyTable
    {
        /// <summary>
        /// database primary keyS.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// FamilyID will be used to identify properties belong to the same family.
        /// </summary>
        public int FamilyId { get; set; }

        public string Name { get; set; }

        public string SourceType { get; set; }

        public string ResourceId { get; set; }

        public string Category { get; set; }

        public int LevelId { get; set; }
                
        public string Parameters { get; set; }        
    }
}
