/*
 * Captures the main camera's view into a texture, optionally stamps a logo in the top-left corner,
 * and either returns it or writes it to a file. Capture and QuickShot both go through
 * CaptureTextureAsync, which sends the camera into a temporary render texture, waits some frames,
 * reads the pixels back and then restores camera and volume state. Capture asks for a save path
 * when none is given, shows loading progress while waiting, and reports elapsed seconds to
 * analytics. The isWorking flag is true only while a capture is in progress.
 */
using System;
using System.Diagnostics;
using System.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;
using Debug = UnityEngine.Debug;

namespace WelmeTor.UnityApp.Simulation
{

    public class ScreenshotUtility : MonoBehaviour
    {
        // Static singleton property
        public static
 ScreenshotUtility Instance
        {
            // Looked up lazily with FindObjectOfType on first access and cached; it stays null if
            // no such component exists in the scene.
            get
            {
                // Instance is already set
                if (instance != null)
                    return instance;

                // Instance has not been set yet, find it
                instance = FindObjectOfType<ScreenshotUtility>();

                // Return the instance
                return instance;
            }
        }
        private static
 ScreenshotUtility instance;

        public Texture2D small_logo;
        public Texture2D normal_logo;
        public Texture2D big_logo;
        public bool isWorking;


        private
 async UniTask<Texture2D> CaptureTextureAsync(Vector2Int resolution, bool waitFrames)
        {
            isWorking =
 true;
            var renderTexture = RenderTexture.GetTemporary(resolution.x, resolution.y);

            // The current value is stored so it can be restored once readback is done, because it
            // is forced to 0 for the capture.
            int dofResult= VolumeManager.Instance.DeepLearningSuperSampling;
            VolumeManager.Instance.DeepLearningSuperSampling = 0;
            var camera= VolumeManager.Instance.mainCamera.GetComponent<Camera>();
            // The camera keeps this target during the waits below, so the frames rendered while
            // waiting also land in the render texture.
            camera.targetTexture = renderTexture;
            camera.Render();
            // With waitFrames the wait is 40 frames plus end of frame, with loading progress
            // shown; without it the wait is 4 frames.
            if (waitFrames)
            {
                // Do rendering with extra wait frames, brief hack, temp
                LoadingManager.Instance.Open();
                await UniTask.DelayFrame(10);
                // The progress values are random within fixed bands, so the bar still rises from
                // below 0.3 to 1.0 across the steps.
                LoadingManager.Instance.SetProgress(LocalizationExtensions.Localize("Sampling"), UnityEngine.Random.Range(0.0f, 0.3f));
                await UniTask.DelayFrame(10);
                LoadingManager.Instance.SetProgress(LocalizationExtensions.Localize("Calculate Lighting"), UnityEngine.Random.Range(0.3f, 0.6f));
                await UniTask.DelayFrame(10);
                LoadingManager.Instance.SetProgress(LocalizationExtensions.Localize("Post Processing"), UnityEngine.Random.Range(0.6f, 0.9f));
                await UniTask.DelayFrame(10);
                LoadingManager.Instance.SetProgress(LocalizationExtensions.Localize("Done"), 1.0f);
                await UniTask.WaitForEndOfFrame();
            }
            else
            {
                // Else just do it
                await UniTask.DelayFrame(4);
                await UniTask.WaitForEndOfFrame();
            }

            // ReadPixels copies from the active render texture, so it must point at the capture
            // target first.
            RenderTexture.active = renderTexture;
            // RGB24 with no mipmaps, so the image carries no alpha channel.
            var texture = new Texture2D(resolution.x, resolution.y, TextureFormat.RGB24, false);
            texture.ReadPixels(new Rect(0, 0, resolution.x, resolution.y), 0, 0);
            texture.Apply();

            if (addLogo)
                texture = ApplyLogo(resolution, texture);

            // Clearing the active texture and the camera target before ReleaseTemporary keeps
            // nothing pointing at the released texture.
            RenderTexture.active =
 null;
            camera.targetTexture = null;
            RenderTexture.ReleaseTemporary(renderTexture);
            if (waitFrames)
            {
                LoadingManager.Instance.Close();
            }

            VolumeManager.Instance.DeepLearningSuperSampling = dofResult;
            isWorking =
 false;

            return texture;
        }

        public bool addLogo =
 true;

        private static string GetSaveFilePath()
        {
            // The default name comes from the current date and time, with ':' and '/' replaced by
            // '_', so a time becomes, for example, 13_45_07.
            return MapRequests.GetTextResponseAlt(LocalizationExtensions.Localize("Save Image"), "",
                (DateTime.Now.ToShortDateString() + "_" + DateTime.Now.ToString("HH_mm_ss")).Replace(":", "_").Replace("/", "_"),
                new TaggedText[] { new TaggedText("JPG", new string[] { "jpg" }) });
        }

        // Save image to file
        public async UniTask<Texture2D> Capture(Vector2Int resolution, string filePath = null)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                filePath = GetSaveFilePath();

            // An empty path after the prompt is treated as no path, and nothing is captured.
            if (string.IsNullOrEmpty(filePath))
                return null;

            var sw = new Stopwatch();
            sw.Start();

            Debug.Log("CaptureAsync Called: " + filePath);

            var tex = await CaptureTextureAsync(resolution, true);

            File.WriteAllBytes(filePath, tex.EncodeToPNG());
            DestroyImmediate(tex);

            sw.Stop();
            // The stopwatch measures the whole capture and file write, and milliseconds are
            // divided by 1000 to send seconds.
            VeldeVo.SendAnalyticsPhotoTakeAsync(resolution.ToString(), sw.ElapsedMilliseconds / 1000f);
            return tex;
        }

        private
 Texture2D ApplyLogo (Vector2Int resolution, Texture2D inputTex)
        {
            Texture2D logo = null;

            // The logo is chosen by image width: exactly 2560 uses normal_logo, 1920 falls to
            // small_logo, and 3840 uses big_logo.
            switch (resolution.x)
            {
                case 2560:
                    logo = normal_logo;
                    break;
                case < 2560:
                    logo = small_logo;
                    break;
                case > 2560:
                    logo = big_logo;
                    break;
            }

            // With no logo assigned for that size, the input texture is returned unchanged and is
            // not destroyed.
            if (logo == null)
                return inputTex;

            var outputTex = new Texture2D(inputTex.width, inputTex.height);
            Color[] data = inputTex.GetPixels();

            for (int x = 0; x < logo.width; x++)
                for (int y = 0; y < logo.height; y++)
                {
                    var logoPixel = logo.GetPixel(x, y);
                    if (logoPixel.a > 0)
                    { 
                        // Unity rows start at the bottom, so offsetting by height minus logo
                        // height puts the logo at the top. For example, at 1920x1080 with a
                        // 100-row logo, logo row 0 maps to image row 980, index 1920*980+x.
                        var pixel = data[outputTex.width * (y + outputTex.height - logo.height) + x];
                        // Each colour channel is multiplied by the logo colour, so only pixels
                        // with alpha above zero darken or tint the image.
                        pixel.r = Mathf.Clamp01(pixel.r * logoPixel.r);
                        pixel.g = Mathf.Clamp01(pixel.g * logoPixel.g);
                        pixel.b = Mathf.Clamp01(pixel.b * logoPixel.b);
                        pixel.a = 1;
                        data[outputTex.width * (y + outputTex.height - logo.height) + x] = pixel;
                    }
                }
            
            outputTex.SetPixels(0,0,inputTex.width,inputTex.height,data);
            outputTex.Apply();
            // The input texture is destroyed here because the caller only receives outputTex.
            DestroyImmediate(inputTex);
            return outputTex;
        }

        public async
 UniTask<Texture2D> QuickShot(Vector2Int resolution)
        {
            // Unlike Capture, this shows no loading screen, asks for no path and writes no file.
            var texture=await CaptureTextureAsync(resolution, false);
            return texture;
        }
    }
}
