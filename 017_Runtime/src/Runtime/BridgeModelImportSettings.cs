/*
 * A ScriptableObject asset that holds a ModelImportSettings and forwards MakeCopy to it.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    public class BridgeModelImportSettings : ScriptableObject
    {
        public ModelImportSettings modelImportSettings;
        public ModelImportSettings MakeCopy() => modelImportSettings.MakeCopy();
    }
}
