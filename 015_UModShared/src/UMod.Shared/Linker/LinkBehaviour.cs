/*
 * Persists one mod script instance on a GameObject as a serialized link tree and restores it at
 * runtime. Serialize records the target's type and builds a root LinkInstance for it through
 * ModLinker. Relink later runs only in play mode: for scene links it re-parents the whole link
 * tree to this component, then raises OnLinkCreated, deserializes the instance, and outside dev
 * mode removes the link component. PreDeserialize and Deserialize both record the produced
 * MonoBehaviour in the object's LinkBehaviourCache so component references can be resolved by link
 * ID. The isRelinked flag stops Relink from running twice on a component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Shared.Linker
{
    /// <summary>
    /// LinkBehaviour aka ModBehaviour defines a root for runtime data persistence of mod scripts in the scene. 
    /// </summary>
    [Serializable, ModDontCompile]
    public class LinkBehaviour : MonoBehaviour
    {
        public static event Action<LinkBehaviour> OnLinkCreated;
        static string[]                 skipAssemblies = new string[] { "Unity" };

        [SerializeField]
        private TypeReference           typeReference   = null;
        [SerializeField]
        private LinkInstance             instance        = null;

        private LinkType                linkType        = LinkType.GameScriptLink;
        private bool                    isRelinked      = false;

        internal ModObjectIdentity ObjectIdentity 
        { 
            // Looked up on every access rather than cached. DestroyInstanceIdentity keeps
            // whichever ModObjectIdentity this returns.
            get => GetComponent<ModObjectIdentity>(); 
        }

        /// <summary>
        /// Gets the mod identity of the linked mod. 
        /// </summary>
        public ModIdentity Identity
        {
            get => ObjectIdentity.ModIdentity;
        }

        internal TypeReference TypeReference 
        { 
            get => typeReference; 
            set => typeReference = value; 
        }

        internal LinkInstance Instance 
        { 
            get => instance; 
            set => instance = value; 
        }

        internal LinkMember[] Members 
        { 
            // Builds a new one-element array on each read, holding only the root instance, which
            // may be null.
            get => new LinkMember[] { instance }; 
        }

        private void Awake()
        {
          
        }

        /// <summary>
        /// Performs deserialization of the bridged script on this LinkBehaviour. An attempt to insert a new or existing script into the current object.
        /// </summary>
        public void Relink(bool isSceneLink)
        {
            // A second call returns at once, so OnLinkCreated and deserialization happen at most
            // once per component.
            if (isRelinked) return;

            // Outside play mode only a warning is logged and isRelinked stays false, so a later
            // play-mode call can still relink.
            if (Application.isPlaying)
            {
                if (instance != null)
                {
                    if (isSceneLink)
                    {
                        // In dev mode the extra identities and the link component are both kept;
                        // otherwise both are destroyed.
                        if(!UModDev.IsDevMode)
                            DestroyInstanceIdentity();

                        // Points Behaviour on every member in the tree at this component before
                        // deserializing, so deserialization runs with this component as the owner
                        // of all members.
                        DeepUpdateLinkBehaviourOwner(this);
                    }

                    // Raised before Deserialize, so handlers see the link while its instance is
                    // not yet restored.
                    ModEvent.Invoke(OnLinkCreated, this);

                    Deserialize();
                }

                if (!UModDev.IsDevMode)
                    DestroyLink(isSceneLink);

                // Set even when instance is null, so a link with nothing to restore also counts as
                // done.
                isRelinked = true;
            }
            else Log.Warning(this, "Re-linking can only be done at runtime");
        }

        /// <summary>
        /// Destroys the instance identity that was used for serialization.
        /// </summary>
        public void DestroyInstanceIdentity()
        {
            ModObjectIdentity[] otherIdentities = GetComponents<ModObjectIdentity>();
            foreach (var identity in otherIdentities)
            {
                // Keeps the identity that ObjectIdentity returns and destroys every other one.
                // Unity's Destroy takes effect at the end of the frame.
                if (identity != ObjectIdentity)
                {
                    Destroy(identity);
                }
            }
        }

        /// <summary>
        /// Destroy this LinkBehaviour.
        /// </summary>
        public void DestroyLink(bool isSceneLink)
        {
            if (isSceneLink)
            {
                // Scene links use deferred Destroy. Other links use DestroyImmediate with
                // allowDestroyingAssets set to true, which can also remove the component from an
                // asset.
                Destroy(this);
            } else
            {
                DestroyImmediate(this, true);
            }
        }

        /// <summary>
        /// Mark this link behaviour as being linked by unity at compile time.
        /// </summary>
        public void MarkAsCompileTimeLinked()
        {
            linkType = LinkType.CompileTimeLink;
        }

        public void Serialize(object target)
        {
            Type targetType = target.GetType();

            typeReference = new TypeReference(targetType);
            instance = ModLinker.CreateLinkHandler(this, targetType, true) as LinkInstance;
            // Throws when ModLinker's handler for the type is not a LinkInstance, because the
            // as-cast then yields null.
            if(instance == null) throw new ArgumentException(string.Format("Cannot link the specified mod type: '{0}' as it cannot be represented as a root type", targetType));
            instance.Serialize(targetType, target);
            
        }

        public object PreDeserialize()
        {
            // Unlike Deserialize, this does not check typeReference first, so instance must
            // already be set.
            object result = instance.PreDeserialize();
            if(result is MonoBehaviour)
            {
                LinkBehaviourCache cache = LinkBehaviourCache.GetCacheForObject(gameObject);
                cache.UpdateRuntimeComponentLink(this, result as MonoBehaviour);
            }
            return result;
        }

        /// <summary>
        /// Peform runtime deserialization on this Link Behaviour.
        /// </summary>
        public object Deserialize()
        {
            Type linkType = typeReference.ReferenceType;
            // If the recorded type cannot be resolved, nothing is restored and null is returned.
            if (linkType == null) return null;

            object result = instance.Deserialize(linkType);
            if (result is MonoBehaviour)
            {
                LinkBehaviourCache cache = LinkBehaviourCache.GetCacheForObject(gameObject);
                cache.UpdateRuntimeComponentLink(this, result as MonoBehaviour);
            }
            return result;
        }

        private void DeepUpdateLinkBehaviourOwner(LinkBehaviour newOwner)
        {
            // Depth-first walk using an explicit stack instead of recursion. Null members,
            // including a missing root, are skipped.
            Stack<LinkMember> memberStack = new Stack<LinkMember>();
            memberStack.Push(instance);

            while (memberStack.Count > 0)
            {
                LinkMember member = memberStack.Pop();

                if (member == null) continue;

                member.Behaviour = newOwner;
                foreach(var childMember in member.Members)
                    memberStack.Push(childMember);
            }
        }

        public static LinkBehaviour FindBehaviourForScript(MonoBehaviour script)
        {
            Type scriptType = script.GetType();
            // Matches on the full type name and returns the first LinkBehaviour on the script's
            // GameObject whose recorded ScriptName equals it, or null if none does.
            string scriptName = scriptType.FullName;
            var behaviours = script.gameObject.GetComponents<LinkBehaviour>();
            foreach (var behaviour in behaviours)
            {
                if (behaviour.typeReference.ScriptName == scriptName)
                    return behaviour;
            }
            return null;
        }

        public static LinkBehaviour CreateLink(MonoBehaviour substitute, bool sceneLink)
        {
            // The added component has no type or instance until Serialize is called on it.
            LinkBehaviour behaviour = substitute.gameObject.AddComponent<LinkBehaviour>();
            return behaviour;
        }
    }
}
