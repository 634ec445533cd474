using System;
using System.Reflection;
using UnityEngine;

namespace UMod.Shared.Linker
{
    // Where type references are stored
    // to be persistent they are serialized
    [Serializable]
    internal sealed class TypeReference
    {
        // Called when we are requesting an assembly 
        // based on the type, this is the host so the
        // host will return it's own references
        public static Func<Type, Assembly> onLinkAssembly;

        // Called when we are requesting an instance
        // based on the type, this is the host so the
        // host will return it's own references
        public static Func<ModIdentity, TypeReference, object> onLinkRequest;

        /// <summary>
        /// The GameObject we link type references with, this returns null
        /// if the reference doesn't represent a UnityEngine.Object type.
        /// </summary>
        public GameObject Target
        {
            // Set by every RequestLinkInstance call, even when the host returns null. targetObject
            // has no [SerializeField], so it is null after a reload until the next request.
            get => targetObject;
        }

        /// <summary>
        /// Class implementation name this type represents.
        /// </summary>
        public string ScriptName
        {
            get
            {
                return scriptName;
            }
        }

        /// <summary>
        /// "Class implementation name, assembly name" this type represents.
        /// </summary>
        public string TypeString
        {
            get
            {
                // Example: scriptName "A.B" with assemblyName "C" gives "A.B, C"; when
                // onLinkAssembly returned no assembly the second part stays "Undefined".
                return string.Format("{0}, {1}", scriptName, assemblyName);
            }
        }

        /// <summary>
        /// The type this reference is representing, this returns null
        /// if the reference can't be find the assembly or type.
        /// </summary>
        public Type ReferenceType
        {
            get
            {
                // Resolved through Type.GetType on every read; the result is not cached.
                return Type.GetType(TypeString);
            }
        }

        /// <summary>
        /// Is this UnityEngine.Object type, returns true if
        /// the type references assembly is UnityEngine.
        /// </summary>
        public bool IsUnityType
        {
            get
            {
                // Contains is a substring test of the stored full assembly name against the simple
                // name of the assembly holding UnityEngine.Object.
                string unityAssemblyName = typeof(UnityEngine.Object)
                    .Assembly.GetName().Name;

                // Could be UnityEngine or UnityEngine.CoreModule etc
                return assemblyName.Contains(unityAssemblyName);
            }
        }

        /// <summary>
        /// Whether the referenced type is a UnityEngine type
        /// UnityEngine types are stored with a special manner
        /// and the type cannot be referenced at runtime.
        /// </summary>
        public bool IsMonoBehaviour
        {
            // True for any UnityEngine.Object subclass, not only MonoBehaviour, and true by
            // default for references made with the parameterless constructor.
            get => isMonobehaviour;
        }

        // The GameObject container, used to look up references for
        // UnityEngine types, as there is no way to get an instance
        // from a UnityEngine based reference
        private GameObject targetObject = null;

        // The assembly name where the type lives, if null we don't
        // know which assembly or a mod doesn't exist in a runtime
        // so that will always be the case which prevents us from
        // re-linking UnityEngine.Object's
        [SerializeField]
        private string assemblyName = "Undefined";

        // The UnityEngine.Object or System.Object type full namespace
        [SerializeField]
        private string scriptName = "Undefined";

        // Whether the type reference was created from a UnityEngine type.
        // UnityEngine types reference the class type instance 
        // and cannot be re-linked with the object Type.
        // Scene bound and assets bound links are handled differently as
        // serializable references are not serializable types.
        [SerializeField]
        private bool isMonobehaviour = true;

        /// <summary>
        /// Leaves scriptName and assemblyName as "Undefined" and isMonobehaviour true.
        /// </summary>
        public TypeReference()
        {
        }

        // The allocation of a type reference class
        public TypeReference(Type type)
        {
            // UnityEngine.Object types must be serialized
            // in container types because reference symbols are not serializable

            // Get the implementation name and full namespace of the type
            scriptName = type.FullName;

            // We have always been UnityEngine.Monobehaviour this needs to default 
            // to true, but here afterwards for logic clarity
            isMonobehaviour = typeof(UnityEngine.Object).IsAssignableFrom(type);

            // Get the assembly of the class reference
            Assembly assembly = ModEvent.Invoke<Assembly, Type>(onLinkAssembly, type);

            // Get the assembly name associated with this type
            if (assembly != null) assemblyName = assembly.FullName;
        }

        // Gets an instance of the type reference in runtime or null
        // Internally used only
        public object RequestLinkInstance(ModIdentity identity, GameObject go = null)
        {
            // Hold reference to GameObject
            targetObject = go;

            // We cannot get an implementation from the assembly and type
            // as this operation must route back through the GameCode host
            // so the host can return our instances, and this is just
            // the abstract implementation
            return ModEvent.Invoke<object, ModIdentity, TypeReference>
                (onLinkRequest, identity, this);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            TypeReference theirRefer = obj as TypeReference;
            if (theirRefer == null)
                return false;

            // Equality uses TypeString only; Target and isMonobehaviour are ignored, so references
            // to one type from different GameObjects are equal.
            return this.TypeString == theirRefer.TypeString;
        }

        public override int GetHashCode()
        {
            // Hashes the same string Equals compares, keeping the two consistent for dictionary
            // and set use.
            return TypeString.GetHashCode();
        }

        public override string ToString()
        {
            return TypeString;
        }
    }
}
