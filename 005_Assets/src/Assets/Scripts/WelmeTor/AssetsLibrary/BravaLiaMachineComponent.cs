/*
 * Abstract MonoBehaviour base; each concrete subclass must implement Operate.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary
{
    /// <summary>
    /// 机械设备组件
    /// </summary>    
    public abstract class BravaLiaMachineComponent : MonoBehaviour
    {
        public abstract void Operate();
    }
}
