/*
 * Placeholder components that ask for an asset by link name and apply it when handed one. In play
 * mode each node's Awake raises the static onNodeCreated event with itself and its nodeLink, and a
 * handler can then pass the resolved asset to OnLinkAsset; both concrete nodes remove themselves
 * afterwards.
 */
using System;
using UnityEngine;
using UMod.Shared;

namespace UMod.Interface
{
    [Serializable, ModDontCompile]
    public abstract class CommonNode<T> : MonoBehaviour where T : class
    {
        #region Members
        public string nodeLink = "";
        #endregion

        #region Events
        public static Action<CommonNode<T>, string> onNodeCreated;
        #endregion

        #region Messages
        private void Awake()
        {
            // Skipped outside play mode, so editor-time Awake calls raise nothing.
            if (Application.isPlaying)
            {
                ModEvent.Invoke(onNodeCreated, this, nodeLink);
            }
        }
        #endregion

        #region Abstract
        public abstract void OnLinkAsset(T value);
        #endregion
    }


    [Serializable]
    public sealed class MaterialNode : CommonNode<Material>
    {
        public override void OnLinkAsset(Material value)
        {
            Renderer rend = GetComponent<Renderer>();
            if (rend != null)
            {
                rend.material = value;
            }

            // Only this component is destroyed; the GameObject and its renderer stay.
            UnityEngine.Object.Destroy(this);
        }
    }

    [Serializable]
    public sealed class PrefabNode : CommonNode<GameObject>
    {
        public override void OnLinkAsset(GameObject value)
        {
            GameObject spawnedObject = GameObject.Instantiate(value, this.transform.position, this.transform.rotation);
            // Destroys the whole placeholder object, leaving just the spawned copy at the node's
            // position and rotation.
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
