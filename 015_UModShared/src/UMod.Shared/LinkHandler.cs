using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UMod.Shared.Linker
{
    /// <summary>
    /// Defines a serializable LinkMember wrapper over a value type.
    /// This class is meant to be inherited by other link handlers
    /// But be marked as serializable by the deriving class.
    /// See <see cref="TypeHandler_PrimitiveBool"/> for an example.
    /// </summary>
    /// <typeparam name="T">A primitive value type.</typeparam>
    [Serializable]
    internal abstract class LinkHandler<T> : LinkMember
    {
        // To create a serializable handler you need to 
        // define a serialized field and return it through this property
        // see TypeHandler_PrimitiveBool for a simple example
        protected abstract T PersistentValue { get; set; }

        /// <summary>
        /// No serializable members for link handlers.
        /// </summary>
        public override IEnumerable<LinkMember> Members
        {
            get
            {
                // Handlers hold one value and no child LinkMembers, so walks over Members end
                // here.
                yield break;
            }
        }

        // If we are serializing a fixed size array the number of elements
        // are always respected. So we keep track no matter how we serialize
        // it's dimensions should always be respected even if elements are
        // explicitly being set to null.
        private bool arrayInitialized = false;

        /// <summary>
        /// Safely serializes a value type using a generic handler interface.
        /// Values and references are guaranteed to be converted to the
        /// defined PersistentValue underlying type.
        /// </summary>
        /// <param name="type">The type being serialized.</param>
        /// <param name="instance">The original value or reference.</param>
        public override void Serialize(Type type, object instance)
        {
            try
            {
                // Only a primitive T triggers Convert.ChangeType; e.g. a float 1.5f into the
                // double handler becomes 1.5, and a char 'A' into the long handler becomes 65.
                instance = ConvertToHandledType(instance, typeof(T));
                PersistentValue = (T)instance;
            }
            catch (InvalidCastException exp)
            {
                // Only InvalidCastException is caught, and on it PersistentValue keeps its
                // previous value; an OverflowException, e.g. a ulong above long.MaxValue, reaches
                // the caller.
                Log.Warning(this, "Failed store value: " + exp);
            }
        }

        /// <summary>
        /// Safely deserialize a locally serialized LinkMember.
        /// This is called from the LinkBehaviour on the deserializing client.
        /// </summary>
        /// <param name="type">The type to safely deserialize.</param>
        /// <returns>An instance of the requested type.</returns>
        public override object Deserialize(Type type)
        {
            // Default value of the underlying name, do not allocate
            if (IsDefaultValue(PersistentValue))
                return null;

            // Safety for deleted UnityEngine.Objects
            object instance = PersistentValue;
            if (instance == null)
                return null;

            try
            {
                // This will all throw if the operation is invalid
                instance = ConvertFromHandledType(instance, type);
                // Conversion failures end in the same null as a default value, so callers cannot
                // tell the two apart.
                return instance;
            }
            catch (Exception exp)
            {
                Log.Warning(this, "Failed restore value: " + exp);
            }

            // We can have instances which are deleted but still ok.
            // This is totally normal for LinkBehaviours using 
            // references to deleted UnityEngine.GameObjects
            return null;
        }

        /// <summary>
        /// Used by the inspector, used for debugging purposes.
        /// This is used by scripts which is shown in the inspector
        /// interface when debugging.
        /// </summary>
        public override string ToString()
        {
            // Example output: TypeHandler_PrimitiveInt(42).
            return string.Format("{0}({1})", GetType().Name, PersistentValue);
        }

        // If we need to convert a standard type such as enum or 
        // float we can do it here
        protected object ConvertToHandledType(object value, Type convertType)
        {
            // There are no built-in generic conversion methods, so
            // we just need to check some edge cases where we don't
            // convert the underlying type

            if (convertType.IsClass == false)
            {
                // These are value types
                // Primitives like enum and float needs 
                // to be converted to integer or double
                if (convertType.IsPrimitive)
                {
                    // Primitive values need to be converted to
                    // a type which is serializable by unity,
                    // such as primitive double and int
                    value = Convert.ChangeType(value, convertType);
                }
            }

            // Enums and decimal are not primitive, so they, like classes and other structs, are
            // returned unconverted.
            return value;
        }

        // If we need to convert a standard type such as enum or 
        // float we can do it here
        protected object ConvertFromHandledType(object value, Type convertType)
        {
            // There are no built-in generic conversion methods, so
            // we just need to check some edge cases where we don't
            // convert the underlying type

            if (convertType.IsClass == false)
            {
                // These are value types
                // Primitives like enum and float needs 
                // to be converted to it's original type
                if (convertType.IsPrimitive)
                {
                    // Convert a primitive to the desired type
                    value = Convert.ChangeType(value, convertType);
                }
            }

            // Example: a stored double 2.5 requested as float comes back as a boxed 2.5f; enum
            // targets are left to the caller.
            return value;
        }

        // Check if the serialized value is the default
        // value of the underlying T type value
        protected bool IsDefaultValue(T value)
        {
            // Zero, false, null and an all-zero struct such as Vector2Int(0, 0) all count as
            // default.
            return EqualityComparer<T>.Default.Equals(value, default(T));
        }
    }
}
