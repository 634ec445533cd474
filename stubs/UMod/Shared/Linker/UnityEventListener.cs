// Stand-in for UMod's runtime library (UMod.Shared.Linker.UnityEventListener): a persistent UnityEvent call (target
// object and method name) kept by the linker; RuntimeInvoke calls the method on the target.
using System;
using System.Reflection;
using UnityEngine;

namespace UMod.Shared.Linker
{
    [Serializable]
    internal sealed class UnityEventListener
    {
        [SerializeField]
        private UnityEngine.Object target;
        [SerializeField]
        private string methodName;

        public UnityEventListener(UnityEngine.Object target, string methodName)
        {
            this.target = target;
            this.methodName = methodName;
        }

        public UnityEngine.Object Target => target;
        public string MethodName => methodName;

        public void RuntimeInvoke(params object[] args)
        {
            if (LinkerUtility.RuntimeNullCheck(target)) return;
            MethodInfo method = target.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                Array.ConvertAll(args, a => a.GetType()), null);
            if (method == null)
            {
                Log.Warning(this, "No method '", methodName, "' on ", target);
                return;
            }
            method.Invoke(target, args);
        }
    }
}
