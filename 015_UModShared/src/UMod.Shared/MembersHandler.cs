using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UMod.Shared.Linker
{
    /// <summary>
    /// Registry of [LinkTypeHandler] types and entry points for relinking mod objects; all state is
    /// static and shared by every mod object.
    /// </summary>
    internal static class ModLinker
    {
        /// <summary>
        /// A HashSet has no defined iteration order, which matters when several inherited handlers
        /// match in CreateLinkHandler.
        /// </summary>
        private static HashSet<ModLinkHandler> handlers = new HashSet<ModLinkHandler>();
        /// <summary>
        /// Set only at the end of InitializeHandlers and never reset.
        /// </summary>
        private static bool initializePerformed = false;

        // This is to prevent infinite recursion
        // if you prefab parent another mod object with 
        // dependecies we will relink the first so the sub object returns
        // to weed out the dependencies first
        private static HashSet<GameObject> alreadyRelinked = new HashSet<GameObject>();

        /// <summary>
        /// Will this host initialize and respect serialized state
        /// for value and reference link handlers, With linkers which
        /// uses static properties this must return true or those
        /// linkers will not work the the host doesn't implement 
        /// serialized linkers properly.
        /// </summary>
        public static bool HasInitializedHandlers
        {
            get => initializePerformed;
        }

        /// <summary>
        /// Performs pre-deserialization on a mod gameObject.
        /// This stage is meant to ensure that scripts can
        /// request their types already from scripts dependencies
        /// before they have attempted to initialize. This is
        /// necessary for things with mod dependencies.
        /// </summary>
        /// <param name="go">The mod object root.</param>
        public static void PreRelinkModObject(GameObject go, bool relinkDependencies)
        {
            if (go == null)
                return;

            // Dependencies are pre-relinked before this object's own scripts, so their types can
            // be requested when these scripts pre-deserialize.
            if (relinkDependencies)
            {
                // Pre-relink mod dependencies
                foreach (LinkDependencies dependencies
                    in go.GetComponentsInChildren<LinkDependencies>(true))
                    dependencies.PreRelinkDependencies();
            }

            // To deserialize the LinkBehaviour we need
            // to gather all of them first with GetComponentInChildren
            LinkBehaviour[] behaviours = go.GetComponentsInChildren<LinkBehaviour>(true);
            // Inactive children are included; a script that throws is logged by PreRelinkModScript
            // and the rest still run.
            foreach (LinkBehaviour script in behaviours)
            {
                // Explicitly deserialize and store deserialized states
                // in the LinkBehaviour script, but don't Awake or Init
                // The LinkBehaviour code must do that after all have been 
                // deserialized first so it can respect any serialization
                // requests from other scripts when Awake or Start is called
                ModLinker.PreRelinkModScript(script);
            }
        }

        /// <summary>
        /// Rebuild serialized state on all LinkBehaviours.
        /// This is meant to be called from internal code only.
        /// </summary>
        /// <param name="go">The mod object to relink.</param>
        /// <param name="isSceneLink">
        /// Whether this LinkBehaviour is serialized in a scene.
        /// </param>
        public static void RelinkModObject(GameObject go,
            bool isSceneLink, bool relinkDependencies)
        {
            RelinkModObjectInternal(go, isSceneLink, relinkDependencies);
            // The visited set is cleared only after the whole recursive pass, so nested calls
            // share it. Calling RelinkModObjectInternal directly leaves entries behind, and later
            // relinks of those objects return at once.
            alreadyRelinked.Clear();
        }

        internal static void RelinkModObjectInternal(GameObject go,
            bool isSceneLink, bool relinkDependencies)
        {
            if (go == null)
                return;
            if (alreadyRelinked.Contains(go))
                return;
            // Marked before dependencies are relinked, so a dependency chain leading back to this
            // object stops here instead of recursing.
            alreadyRelinked.Add(go);

            if (relinkDependencies)
            {
                // Relink mod dependencies
                foreach(LinkDependencies dependencies
                    in go.GetComponentsInChildren<LinkDependencies>(true))
                {
                    // Relink dependencies and hide them in editor
                    dependencies.RelinkDependencies();
                    dependencies.hideFlags = HideFlags.HideInInspector;
                }
            }

            // To deserialize the LinkBehaviour we need
            // to gather all of them first with GetComponentInChildren
            LinkBehaviour[] behaviours = go.GetComponentsInChildren<LinkBehaviour>(true);
            // Inactive children are included; isSceneLink is passed unchanged to every script.
            foreach (LinkBehaviour script in behaviours)
            {
                // Explicitly deserialize and store deserialized states
                // in the LinkBehaviour script, but don't Awake or Init
                // The LinkBehaviour code must do that after all have been 
                // deserialized first so it can respect any serialization
                // requests from other scripts when Awake or Start is called
                ModLinker.RelinkModScript(script, isSceneLink);
            }

            // Hide all LinkBehaviourCache object in editor, these
            // should always be hidden as they are internal
            foreach (LinkBehaviourCache cache in
                go.GetComponentsInChildren<LinkBehaviourCache>(true))
                cache.hideFlags = HideFlags.HideInInspector;
        }

        /// <summary>
        /// Pre-deserializes a LinkBehaviour.
        /// </summary>
        /// <param name="script">The mod script to pre-relink.</param>
        public static void PreRelinkModScript(LinkBehaviour script)
        {
            if (script == null)
                return;

            // Exceptions are logged, not rethrown, so one broken script does not stop the rest of
            // the object.
            try
            {
                script.PreDeserialize();
            }
            catch (Exception exp)
            {
                Log.Warning(typeof(ModLinker), "Failed to pre-relink mod script (",
                    script, "): ", exp);
            }
        }

        /// <summary>
        /// Deserializes a reference LinkBehaviour.
        /// </summary>
        /// <param name="script">The mod script to re-link.</param>
        /// <param name="isSceneLink">
        /// Whether this LinkBehaviour is serialized in a scene.
        /// </param>
        public static void RelinkModScript(LinkBehaviour script,
            bool isSceneLink)
        {
            if (script == null)
                return;

            // As in PreRelinkModScript, failures are logged and swallowed.
            try
            {
                script.Relink(isSceneLink);
            }
            catch (Exception exp)
            {
                Log.Warning(typeof(ModLinker), "Failed to relink mod script (",
                    script, "): ", exp);
            }
        }

        /// <summary>
        /// Destroys a mod script, shortcut for Destroy and DestroyImmediate.
        /// </summary>
        /// <param name="component">The mod script instance to destroy.</param>
        /// <param name="isSceneLink">Whether serialized link is are serialized in scene.</param>
        public static void DestroyModComponent(MonoBehaviour component, bool isSceneLink)
        {
            // Destroy removes the component later in the frame; DestroyImmediate with
            // allowDestroyingAssets true removes it at once, even when it belongs to an asset.
            if (isSceneLink)
            {
                // This is a game script which exists in scene
                MonoBehaviour.Destroy(component);
            }
            else
            {
                // Not bound to a scene, so destroy immediately
                // and allow destroying assets
                MonoBehaviour.DestroyImmediate(component, true);
            }
        }

        // Initialize link handlers to receive serialization
        // and de-serialization events from UnityEngine objects
        internal static void InitializeHandlers()
        {
            // Clearing first lets repeat calls rebuild the registry instead of adding to it.
            handlers.Clear();

            // Get all LinkHandler types
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            // Only types of this assembly are scanned; handlers declared elsewhere are never
            // registered. If GetTypes throws, the registry is left empty.
            foreach(Type type in types)
            {                
                // Only register types with [LinkTypeHandler] attribute
                if(type.IsDefined(typeof(LinkTypeHandlerAttribute), false))
                {                    
                    // One entry per attribute: TypeHandler_PrimitiveInt with nine attributes adds
                    // nine entries that share one linkerType.
                    object[] arr = Attribute.GetCustomAttributes(
                        type, typeof(LinkTypeHandlerAttribute), false);

                    // Get all linker handler attributes
                    foreach (var attribute in arr)
                    {
                        LinkTypeHandlerAttribute linkHandlerAttrib =
                            attribute as LinkTypeHandlerAttribute;

                        // Do we have an attribute?
                        if(linkHandlerAttrib == null)
                        {
                            continue;
                        }

                        handlers.Add(new ModLinkHandler()
                        {
                            attribute = linkHandlerAttrib,
                            linkerType = type
                        });
                    }
                }
            }

            initializePerformed = true;
        }
        
        // Creates a SerializableHandler for the link type
        internal static LinkMember CreateLinkHandler(LinkBehaviour behaviour,
            Type linkedType, bool isClassInstance = false)
        {
            // Returns null when no rule matches, e.g. a primitive with no registered handler such
            // as IntPtr. With isClassInstance true the registry is skipped, so even int gets null
            // while any class or non-primitive struct gets a LinkInstance.
            LinkMember linker = null;

            // It's impossible for a nested class or struct instance
            // to be IList or IEnumerable, so when we are serializing
            // a class or struct member we can skip this check
            if (isClassInstance == false)
            {
                // Types that are arrays or pass LinkArray.IsGenericList always get a LinkArray and
                // never reach the registry, so a [LinkTypeHandler] for List<> has no effect here.
                if (linkedType.IsArray || LinkArray.IsGenericList(linkedType))
                {
                    // We create an array collection link
                    // which holds all array elements
                    linker = ScriptableObject.CreateInstance<LinkArray>();
                }

                // No standard linker, so we check external linkers
                // but we wan't to skip this step for the LinkArray since
                // users can add a LinkTypeHandler for List<>, and such
                // we skip the whole thing if we are a list or array and 
                // we couldn't create a LinkArray.
                if (linker == null)
                {
                    bool inheritFound = false;
                    List<ModLinkHandler> inheritHandlers = new List<ModLinkHandler>();

                    // Add another type serializer
                    foreach (var handler in handlers)
                    {
                        // An exact match wins at once and discards any inherited candidates found
                        // so far.
                        if (handler.attribute.HandledType == linkedType)
                        {
                            // Create instance of a serializable handler
                            linker = ScriptableObject.CreateInstance(handler.linkerType) as LinkMember;
                            inheritFound = true;
                            break;
                        }
                        else if (handler.attribute.HandleInherited)
                        {
                            // LinkedType is also assignable to HandledType
                            // We cache these handlers until we have finished
                            // our type rule matching to see if there is a better
                            // handler for our LinkedType, but store it's possible
                            // inheritance handler for fallback if we can't find one
                            if (handler.attribute.HandledType.IsAssignableFrom(linkedType))
                            {
                                inheritHandlers.Add(handler);
                            }
                        }
                    }

                    if (!inheritFound)
                    {
                        // If we have potential inheritence link fallbacks then
                        // select the first collected one
                        if (inheritHandlers.Count > 0)
                        {
                            // The first collected candidate wins; with several matching base
                            // types, which one that is follows HashSet order.
                            linker = ScriptableObject.CreateInstance(
                                inheritHandlers[0].linkerType) as LinkMember;
                        }
                    }
                }
            }
            
            // No external linkers and no standard linkers created
            // This is public or private non-UnityEngine instance
            // Maybe we have an class or struct we can serialize
            if(linker == null)
            {
                // IsClass is false for structs, so non-primitive
                // value types are checked as well
                if(linkedType.IsClass ||
                    (linkedType.IsValueType && !linkedType.IsPrimitive))
                {
                    // Use our link instance handler for class and struct types
                    linker = ScriptableObject.CreateInstance<LinkInstance>();
                }
            }

            // Every created handler, LinkArray and LinkInstance included, gets its owner before
            // being returned.
            if(linker != null)
            {
                // Assign owning LinkBehaviour to this linker so we can
                // access things like references to the GameObject or mono scripts
                // later without having to pass through serialization calls
                // which cannot access serializable wrapped versions of
                // mono scripts or gameobjects, so this a convenience for
                // LinkBehaviours
                linker.Behaviour = behaviour;
            }

            return linker;
        }
    }
}
