using System;
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
    /// <summary> Enum type serializer wrapper </summary>
    [Serializable]
    [LinkTypeHandler(typeof(Enum), true)]
    internal sealed class TypeHandler_PrimitiveEnum : LinkHandler<int>
    {
        /// <summary>
        /// Stored as int whatever the enum's underlying type is; a member whose value is 0 reads
        /// back as default, so Deserialize returns null for it.
        /// </summary>
        [SerializeField]
        private int enumValue = 0;

        // Methods below are implementation details, else code style is akward
        // primitives in .Net use inheritance and are harder to work with
        // if you are learning by reading this code
        protected override int PersistentValue
        {
            get
            {
                return enumValue;
            }

            set
            {
                enumValue = value;
            }
        }

        /// <summary>
        /// The enum type is neither class nor primitive, so ConvertFromHandledType returns the
        /// stored boxed int as is; the switch below then narrows it to the underlying type.
        /// </summary>
        public override object Deserialize(Type type)
        {
            // This is mostly identical to the base method, except we need
            // to convert the deserialized enum value to the value of the underlying
            // enum value, based on the type being deserialized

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

                // If we are creating an enumeration type, we must respect
                // the underlying value type of the enum, not cast as int
                Type enumType = Enum.GetUnderlyingType(type);
                if (instance != null)
                {
                    // If we are deserializing a byte enum we must
                    // convert it to byte value instead of int
                    if (instance.GetType() != enumType)
                    {
                        // We need to unbox the converted enum back to the
                        // actual type so the runtime knows which type it
                        // has to assign to the enum field, failing to do this
                        // the framework will throw a InvalidCastException since it
                        // doesn't know which type to access the object instance
                        switch (Type.GetTypeCode(enumType))
                        {
                            // Example: value 3 of a byte-backed enum comes in as Int32 and leaves
                            // as a boxed byte 3.
                            case TypeCode.Byte:
                                instance = Convert.ToByte(instance);
                                break;
                            case TypeCode.SByte:
                                instance = Convert.ToSByte(instance);
                                break;
                            // Unity cannot serialize int64 or uint64
                            // so there is no point to deal with these
                            case TypeCode.Int16:
                                instance = Convert.ToInt16(instance);
                                break;
                            case TypeCode.UInt16:
                                instance = Convert.ToUInt16(instance);
                                break;
                            case TypeCode.Int32:
                                instance = Convert.ToInt32(instance);
                                break;
                            case TypeCode.UInt32:
                                instance = Convert.ToUInt32(instance);
                                break;
                            // For 64-bit enums the boxed int is returned unchanged after the
                            // warning.
                            case TypeCode.UInt64:
                            case TypeCode.Int64:
                                Log.Warning(this, "64-bit enum values are no supported");
                                break;
                        }
                    }
                }

                return instance;
            }
            catch (Exception exp)
            {
                // Covers Enum.GetUnderlyingType on a non-enum type and Convert overflow, e.g. 300
                // for a byte enum; both log and return null.
                Log.Warning(this, "Failed restore value: " + exp);
            }

            // We can have instances which are deleted but still ok.
            // This is totally normal for LinkBehaviours using 
            // references to deleted UnityEngine.GameObjects
            return null;
        }
    }
}
