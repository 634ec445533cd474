namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// A status an issue can hold. Statuses are shown sorted by OrderIndex, and the one with
    /// IsDefaultActive set is applied to newly created issues.
    /// </summary>
    public class IssueStatus
    {
        /// <summary>
        /// Unique ID of the IssueStatus
        /// </summary>
        public string ID;

        /// <summary>
        /// Name of the Status e.g Open, In-Progress
        /// </summary>
        public string Name;

        /// <summary>
        /// Display order indicating how to order the "Statuses" on startscreen (Concerto)
        /// </summary>
        public int OrderIndex;

        /// <summary>
        /// String hecnumeric with the html color #XX#XX#XX (RGB) modifier used to display a color around the chosen status
        /// </summary>
        public string ColorCode;

        /// <summary>
        /// This status will be used by default when creating a new issue
        /// </summary>
        public bool IsDefaultActive;
    }
}
