// Stand-in for UnityEngine.LayerMask: the engine's built-in layers (a project's own layers are set in its
// project settings, which are not here, so their names give -1 as in the engine, unless a player part names them as
// its project's settings would, with SetProjectLayers).
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value { get; set; }

        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName) is var i && i >= 0 && layerName.Length > 0 ? i : -1;
        public static string LayerToName(int layer) => layer >= 0 && layer < s_Names.Length ? s_Names[layer] : string.Empty;
        public static int GetMask(params string[] layerNames) { var mask = 0; foreach (var n in layerNames) { var l = NameToLayer(n); if (l >= 0) mask |= 1 << l; } return mask; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        /// <summary>The project's own layers from 8 on, as its project settings name them.</summary>
        public static void SetProjectLayers(params string[] names)
        {
            var all = new string[8 + names.Length];
            Array.Copy(s_Names, all, s_Names.Length);
            for (var i = s_Names.Length; i < 8; i++) all[i] = "";
            Array.Copy(names, 0, all, 8, names.Length);
            s_Names = all;
        }
    }
}
