using UnityEngine;

namespace UMod.Shared.Linker
{
    internal class LinkerUtility
    {
        /// <summary>
        /// Performs a comprehensive runtime null check on the input object.
        /// </summary>
        public static bool RuntimeNullCheck(object instance)
        {
            if (instance == null) return true;
            if(instance is Object)
            {
                Object unityObj = instance as Object;
                // A destroyed Unity object is not a null reference, but Unity's overridden Equals
                // reports it as null.
                if (unityObj.Equals(null))
                    return true;
            }
            return false;
        }
    }
}
