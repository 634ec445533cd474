using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace UMod.Shared.Linker
{
    /// <summary>
    /// Serializes a plain class or struct as a TypeReference plus one child LinkMember per non-null
    /// serializable field; the object itself is recreated by the host through
    /// TypeReference.onLinkRequest.
    /// </summary>
    [Serializable]
    internal sealed class LinkInstance : LinkMember
    {
        [SerializeField]
        private TypeReference reference = null;

        [SerializeField]
        private List<LinkInstanceMember> instanceMembers = new List<LinkInstanceMember>();

        /// <summary>
        /// Host-created instance shared by PreDeserialize and Deserialize so both fill the same
        /// object; it is set only by those two and never cleared.
        /// </summary>
        private object runtimePreDeserializeInstance = null;

        /// <summary>
        /// Cached and constructed class or struct serializable members.
        /// </summary>
        public override IEnumerable<LinkMember> Members
        {
            get
            {
                // Yields children in field order from Serialize; fields that were null have no
                // entry.
                foreach (LinkInstanceMember instanceMember in instanceMembers)
                {
                    // Yield all handlers
                    yield return instanceMember.memberLink;
                }
            }
        }

        // Create a type referenced instance LinkMember from an object
        // which is a non-serialable class or struct instance
        public override void Serialize(Type type, object instance)
        {
            // Create scriptable object type reference
            reference = new TypeReference(type);

            // Reflect type and iterate over it's public and 
            // private serializable members
            foreach (FieldInfo info in Reflect(type))
            {
                // Get the field instance
                object memberInstance = info.GetValue(instance);
                // A null field gets no entry, so after Deserialize it keeps whatever the
                // host-created instance holds. The handler below is chosen by the runtime type,
                // not info.FieldType, so a field declared as a base type gets the subclass's
                // handler.
                if (memberInstance == null)
                {
                    // Field contains null value
                    // Do not need to serialize null
                    continue;
                }

                // Find serializer for type
                LinkMember member = ModLinker.CreateLinkHandler(Behaviour, memberInstance.GetType(), false);

                // Serialize the class or struct member
                member.Serialize(info.FieldType, memberInstance);

                // Cache the created link handler instance
                instanceMembers.Add(new LinkInstanceMember
                {
                    memberName = info.Name,
                    memberLink = member
                });
            }
        }

        // Pre-Deserialize a non-serializable instance
        // e.g SerializableClass instance = LinkInstance.PreDeserialize() as SerializableClass;
        public object PreDeserialize()
        {
            // A null answer from the host is not cached, so the next call asks again.
            if (runtimePreDeserializeInstance != null)
                return runtimePreDeserializeInstance;

            // Calls into TypeReference.onLinkRequest first.
            // Expects the host to create the instance of the referenced type.
            runtimePreDeserializeInstance = reference.RequestLinkInstance(
                Behaviour.Identity, Behaviour.gameObject
            );

            return runtimePreDeserializeInstance;
        }

        // Deserialize a local instance from a type reference.
        // type is unused here since we can rely on the instance passed 
        // from TypeReference.RequestLinkInstance, but if we want to 
        // reconstruct the instance here instead we can leave the instance
        // control to the mod host.
        // This would pass us the type and we could create the instance
        // by calling Activator.CreateInstance(type)
        public override object Deserialize(Type type)
        {
            // Check if we pre-deserialized the instance this link references.
            object instance = runtimePreDeserializeInstance;
            // Reached when PreDeserialize was never called or got null; the result is cached here
            // too.
            if (instance == null)
            {
                // Calls into TypeReference.onLinkRequest first.
                // Expects the host to create the instance of the referenced type.
                runtimePreDeserializeInstance = instance = reference.RequestLinkInstance(
                    Behaviour.Identity, Behaviour.gameObject
                );

                // Reference couldn't be handled by the host
                if (instance == null)
                    return null;
            }

            // We are guaranteed to have our instance type at this point
            // so we safe to reflect over it's serializeable members
            // and inject our serialized state
            foreach (FieldInfo info in Reflect(instance.GetType()))
            {
                // Each field is matched against every stored member by current name or by
                // FormerlySerializedAs old name. For a struct, instance is the boxed object from
                // the host, so SetValue writes into that box and the returned object carries the
                // values.
                foreach (LinkInstanceMember member in instanceMembers)
                {
                    if (member.memberName != info.Name)
                    {
                        // Only the first FormerlySerializedAs attribute is read, e.g. a field
                        // renamed from speed to velocity picks up the member stored as speed.
                        if (info.IsDefined(typeof(FormerlySerializedAsAttribute), false))
                        {
                            // Try to get the legacy serialized field
                            FormerlySerializedAsAttribute formerlySerializedAs =
                                info.GetCustomAttributes(
                                    typeof(FormerlySerializedAsAttribute), false
                                )[0] as FormerlySerializedAsAttribute;

                            if (formerlySerializedAs != null)
                            {
                                // The name must be the same as the legacy serialized field
                                if (formerlySerializedAs.oldName != member.memberName)
                                {
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // Restore member instance from created linker
                    object nestedInstance = member.memberLink.Deserialize(info.FieldType);
                    // Handlers return null for default values such as 0 or false; null passed to
                    // SetValue writes the field type's default, so a value-type field still ends
                    // up 0.
                    if (LinkerUtility.RuntimeNullCheck(nestedInstance))
                    {
                        // We deserialized a value or reference type
                        // to a destroyed unity instance, so we need
                        // to explicitly assign a null value here
                        info.SetValue(instance, null);
                    }
                    else info.SetValue(instance, nestedInstance);
                }
            }

            // All done! Return the constructed nested instance
            return instance;
        }

        // Used by the inspector to show the name of this linker
        public override string ToString()
        {
            string nameStr = "null";
            // Shows LinkInstance(null) before Serialize has created a reference.
            if (reference != null)
                nameStr = reference.ToString();

            return string.Format("{0}({1})", GetType().Name, nameStr);
        }

        // Reflects an instance type and all base types and 
        // returns all public and private fields
        private IEnumerable<FieldInfo> Reflect(Type type)
        {
            // We need to reflect all the base types of the instance
            // to get serializable fields from base types. Reflection
            // does not ensure you get all the fields from base types
            for (var currentType = type;
                currentType != typeof(object);
                currentType = currentType.BaseType)
            {
                // Get all public and private serializeable instance fields
                FieldInfo[] reflectObjectFields = currentType.GetFields(
                    BindingFlags.Instance |
                    BindingFlags.Public | BindingFlags.NonPublic
                );

                // GetFields on a derived type omits private fields of its bases, so each level of
                // the hierarchy is queried on its own.
                for (int i = 0; i < reflectObjectFields.Length; i++)
                {
                    FieldInfo fieldInfo = reflectObjectFields[i];

                    // Do not serialize members with [NonSerialized] attribute
                    if (fieldInfo.IsNotSerialized)
                        continue;

                    // Public, protected and protected internal fields pass without attributes;
                    // only private and internal fields need [SerializeField].
                    if (fieldInfo.IsPrivate || fieldInfo.IsAssembly)
                    {
                        // Only serialize if serialize attributes are defined
                        if (!CheckFieldIsSerializable(fieldInfo))
                            continue;
                    }

                    yield return fieldInfo;
                }
            }
        }
        
        // Does the field contain serializable attributes
        // If a field is private and doesn't contain serializable
        // attributes then it's skipped as a serializable member
        // Similar rules apply as if you were to define a serializable
        // class or struct as you normally would in any other unity script
        private bool CheckFieldIsSerializable(FieldInfo info)
        {
            // Do not serialize members with [NonSerialized] attribute
            Attribute[] attributes = Attribute.GetCustomAttributes(info, typeof(NonSerializedAttribute), true);
            if (attributes.Length != 0)
                return false;

            // Serialize private members which have [SerializeField] attribute
            attributes = Attribute.GetCustomAttributes(info, typeof(SerializeField), true);
            if (attributes.Length != 0)
                return true;

            // Cannot serialize this field
            return false;
        }
    }
}
