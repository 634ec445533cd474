using WelmeTor.Format.Resources;

namespace WelmeTor.Integration.Navisworks
{
    /// <summary>
    /// Metadata of a model
    /// </summary>
    public struct ModelMeta
    {
        /// <summary>
        /// Cad Layer the transform has in CAD source data
        /// </summary>
        public string Layer;

        /// <summary>
        /// Category of a model
        /// </summary>
        public string Category;

        /// <summary>
        /// Unit of a model
        /// </summary>
        public float Unit;

        /// <summary>
        /// Parameters of a model
        /// </summary>
        public Parameters Parameters;

        /// <summary>
        /// Name of a model
        /// </summary>
        public string Name;

        /// <summary>
        /// Id of a model
        /// </summary>
        public string ResourceId;
    }
}
