using System;

namespace UMod.Shared
{
    /// <summary>
    /// Serializable Type reference stored by assembly-qualified name. It is resolved lazily and
    /// cached after the first successful lookup.
    /// </summary>
    [Serializable]
    public sealed class ModSerializedType
    {
        [UnityEngine.SerializeField]
        private string assemblyQualifiedName = null;

        /// <summary>
        /// Stores a cached version of the type to prevent reflection if this value is non-null. Use the 
        /// TryResolve method to resolve and cache this value.
        /// </summary>
        private Type cachedType = null;

        /// <summary>
        /// Resolving here also fills the cache.
        /// </summary>
        public bool HasValidType { get { return TryResolve() != null; } }

        public ModSerializedType() { }
        public ModSerializedType(Type type)
        {
            if(type == null) throw new ArgumentNullException("type");
            assemblyQualifiedName = type.AssemblyQualifiedName;
            cachedType = type;
        }

        /// <summary>
        /// Tries to resolve the type reference.
        /// </summary>
        /// <returns>Will return null if the serialized type is broken.</returns>
        private Type TryResolve()
        {
            if (cachedType == null)
            {
                // A null name would make Type.GetType throw, so the name is replaced first.
                if (assemblyQualifiedName == null) assemblyQualifiedName = string.Empty;
                // An unresolved name leaves cachedType null, so every later call retries the
                // lookup.
                cachedType = Type.GetType(assemblyQualifiedName);
            }
            return cachedType;
        }

        /// <summary>
        /// Clear reference and resolved caches. This will cause the object to be considered invalid until a new reference is assigned.
        /// </summary>
        public void ClearReference()
        {
            // After clearing, HasValidType is false until a new reference is assigned.
            assemblyQualifiedName = null;
            cachedType = null;
        }

        #region Type Conversion
        /// <summary>
        /// A null Type converts to a null reference, not to an empty ModSerializedType.
        /// </summary>
        public static implicit operator ModSerializedType(Type type)
        {
            if (type == null) return null;
            return new ModSerializedType(type);
        }
        
        public static implicit operator Type(ModSerializedType type)
        {
            if (type == null) return null;
            return type.TryResolve();
        }
        #endregion
    }
}
