/*
 * Holds a base folder name for converted assets and a helper that turns any string into a usable
 * file name.
 */
using System.Collections.Generic;
using UnityEngine;
using WelmeTor.Integration.Unity;

namespace WelmeTor.Viewer
{
    public class CreateUnityEditorAssets 
    {
        public static string BaseFolder = "WelmeTorConvertedAssets";
        public static string GetSafeFilename(string filename)
        {
            // Splits on each invalid file-name character, then on dots, joining with underscores;
            // for example "a/b.c" becomes "a_b_c", so dots are replaced too.
            return string.Join("_", string.Join("_", filename.Split(System.IO.Path.GetInvalidFileNameChars())).Split('.'));
        }


        public static void GenerateUnityTextureAssets(bool forceReplace, List<Material> mats)
        {
        }

        

        public static void GenerateUnityMaterialAssets(bool forceReplace, List<Material> mats)
        {
        }
    }
}
