using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Shared.Linker
{
    /// <summary>
    /// Handlers derive from ScriptableObject, so they are made with
    /// ScriptableObject.CreateInstance, as ModLinker.CreateLinkHandler does, not with new.
    /// </summary>
    [Serializable]
    internal abstract class LinkMember : ScriptableObject
    {
        /// <summary>
        /// All serializable members and properties.
        /// </summary>
        public abstract IEnumerable<LinkMember> Members { get; }

        /// <summary>
        /// The LinkBehaviour which owns the unserialized
        /// member this LinkHandler was created from.
        /// </summary>
        public LinkBehaviour Behaviour
        {
            // Set by ModLinker.CreateLinkHandler right after creation; LinkInstance reads
            // Behaviour.Identity and Behaviour.gameObject, so it must be set before Deserialize or
            // PreDeserialize.
            get => behaviour;
            internal set => behaviour = value;
        }

        // The script which owns the nested instance object we
        // serialize through this linker. This provides us some convenience
        // things through the behaviour instance, such as reference to a
        // mono behaviours GameObject
        [HideInInspector]
        [SerializeField] protected LinkBehaviour behaviour = null;

        /// <summary>
        /// Serializes an instance reference to this LinkMember.
        /// </summary>
        /// <param name="type">The underlying serializeable type.</param>
        /// <param name="instance">The instance of the serializable type.</param>
        public abstract void Serialize(Type type, object instance);

        /// <summary>
        /// Returns the deserialized instance with desired type.
        /// </summary>
        /// <param name="type">The underlying serializeable type.</param>
        /// <returns>The deserialized instance with desired type.</returns>
        public abstract object Deserialize(Type type);

        /// <summary>
        /// Used by the inspector, used for debugging purposes.
        /// This is used by scripts which is shown in the inspector
        /// interface when debugging.
        /// </summary>
        public abstract override string ToString();
    }
}
