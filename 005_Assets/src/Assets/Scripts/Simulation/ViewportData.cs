/*
 * Stores one saved camera viewport as a thumbnail texture, a random name and camera transform
 * values. The texture is skipped in JSON and written instead as an image file named after the
 * viewport. ClearJpgExport removes that file and the texture.
 */
using Newtonsoft.Json;
using System.IO;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    [System.Serializable]
    public class ViewportData
    {
        [JsonIgnore]
        public Texture2D screenshot;
        public string name;
        public TransformValue cameraTransformValues;

        public ViewportData()
        {
        }

        public ViewportData(Texture2D e, TransformValue a)
        {
            // The GUID string is the file name, so saving and deleting must use the same name.
            name = System.Guid.NewGuid().ToString();
            SaveThumbnail(e, a);
        }

        public void ClearJpgExport()
        {
            // Errors are swallowed, so a missing file still lets the texture be destroyed.
            try { File.Delete(Path.Combine(PanelContent_Viewport.ViewportsDirectory, name + ".jpg")); } catch { }
            Object.Destroy(screenshot);
        }

        public void SaveThumbnail(Texture2D e, TransformValue a)
        {
            // The target keeps the aspect ratio at width 320, for example 1920x1080 becomes
            // 320x180.
            TextureExtensions.ResizeTexture(e, 320, (int)(320f / e.width * e.height));
            screenshot = e;
            cameraTransformValues = a;
            File.WriteAllBytes(Path.Combine(PanelContent_Viewport.ViewportsDirectory, name + ".jpg"), screenshot.EncodeToPNG());
        }
    }
}
