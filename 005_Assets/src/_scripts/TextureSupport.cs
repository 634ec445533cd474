/*
 * Turns raw texture bytes and material texture descriptors into Unity textures ready for
 * rendering. GetTexture is the entry point. Non-original textures come from a per-name cache of
 * Resources assets through GetInternalTexture. Original ones are decoded, made square and
 * power-of-two, optionally turned into a normal map or a cutout alpha, then passed through
 * procedural filters parsed from the texture name. Resize and the filter renderer use the global
 * RenderTexture.active slot and reset it to null afterwards, while normal-map conversion and the
 * tile filter work on CPU pixel arrays, so textures must stay readable until GetTexture's final
 * Apply.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using WelmeTor.FileStream;

using Debug = UnityEngine.Debug;
using Vector2 = UnityEngine.Vector2;
using Color = UnityEngine.Color;
using Resources = UnityEngine.Resources;

using WelmeTor.FileStream.MaterialConverter;

namespace WelmeTor.UnityApp
{
    public class TextureSupport
    {
        /// <summary>
        /// Wraps coordinates around the edges so that neighbours of border pixels come from the
        /// opposite side: for w = 8, x = -1 gives (-1 + 8) % 8 = 7 and x = 8 gives 0. Only one wrap
        /// is handled, so x must lie in [-w, 2w) and y in [-h, 2h).
        /// </summary>
        static int accessIndex(int x, int y, int w, int h)
        {
            //periodic condition
            return (x + w) % w + ((y + h) % h) * w;
        }

        /// <summary>
        /// Scales by blitting into a temporary render texture and reading the result back. Point
        /// filtering on both ends gives nearest-neighbour sampling, and the source's filterMode is
        /// left set to Point.
        /// </summary>
        public static Texture2D Resize(Texture2D source, int newWidth, int newHeight)
        {
            source.filterMode = FilterMode.Point;
            RenderTexture rt = RenderTexture.GetTemporary(newWidth, newHeight);
            rt.filterMode = FilterMode.Point;
            // ReadPixels reads from the active render texture, so rt must be active before the
            // read, and it is reset to null before being released.
            RenderTexture.active = rt;
            Graphics.Blit(source, rt);

            Texture2D nTex = new Texture2D(newWidth, newHeight);
            nTex.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
            // Uploads the read-back pixels and builds mipmaps; the new texture stays CPU-readable.
            nTex.Apply();
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rt);

            return nTex;
        }

        /// <summary>
        /// One parsed filter segment from a texture name: the word before the first space, and the
        /// numbers after it.
        /// </summary>
        private class proceduralFilter
        {
            public string name;
            public List<float> parameters = new List<float>();
        }

        /// <summary>
        /// Keyed by resource name plus "_BUMP" for bump maps, so one resource can be cached both as
        /// a colour texture and as a derived normal map. Failed loads are cached as null too.
        /// </summary>
        static private Dictionary<string, Texture2D> internalTextureCache = new Dictionary<string, Texture2D>();

        /// <summary>
        /// isTransparent is set only when the material asks for alpha-cutout switching and a
        /// sampled pixel has alpha other than 1.
        /// </summary>
        public static Texture2D GetTexture(FileStream.Material mat, FileStream.Texture VRCTexture, FileStream.TextureData data, out bool isTransparent)
        {
            // "<Unnamed>" marks a missing file name; in that case the descriptor's texture name is
            // used instead.
            string textureName = VRCTexture.TextureFileName == "<Unnamed>" ? VRCTexture.TextureName : VRCTexture.TextureFileName;

            // Non-original textures ignore the supplied bytes, come from the shared cache and are
            // never reported as transparent.
            if (!VRCTexture.IsOriginal)
            {
                isTransparent = false;
                return GetInternalTexture(textureName, VRCTexture.Type == FileStream.Texture.TextureType.Bump);
            }
            Texture2D texture = null;
            isTransparent = false;

            string processingType = VRCTexture.GetTypeAsString();
            string textureType = VRCTexture.CutOutColorInputName;

            // look for procedural filters in textureName
            string filename = textureName;
            string prefix = MaterialConverter.TextureFilenameSeparator;
            // Filters exist only when the name starts with the separator. The Split then gives an
            // empty first element, the real file name second, and one filter per further element.
            // For example, "<sep>wood.png<sep>tran 0 0.5 1 1" yields the file "wood.png" and a
            // "tran" filter with parameters 0, 0.5, 1 and 1.
            bool containPrefix = !string.IsNullOrEmpty(filename) && filename.Substring(0, prefix.Length) == prefix;
            List<proceduralFilter> filters = new List<proceduralFilter>();
            if (containPrefix)
            {
                var split = filename.Split(new string[] { prefix }, StringSplitOptions.None);
                filename = split[1];
                for (int i = 2; i < split.Length; i++)
                {
                    proceduralFilter filter = new proceduralFilter();
                    var spl2 = split[i].Split(new char[] { ' ' });
                    filter.name = spl2[0];
                    for (int j = 1; j < spl2.Length; j++)
                    {
                        // The invariant number format keeps "0.5" parsing the same under every
                        // system locale. A non-numeric token throws FormatException out of
                        // GetTexture.
                        filter.parameters.Add(float.Parse(spl2[j], System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                    }
                    filters.Add(filter);
                }
            }
            // This marker name means there are no image bytes, so a blank 1024×1024 canvas is
            // created for the procedural filters to draw on.
            if (filename == "NO_TEXTURE_SOURCE")
            {
                texture = new Texture2D(1024, 1024);
            }
            else
            {
                texture = new Texture2D(8, 8);
                // LoadImage replaces the 8×8 placeholder size with the decoded image's own size.
                texture.LoadImage(data.data);
                if (texture != null)
                {
                    // Non-square or non-power-of-two images are scaled to a square whose side is
                    // the next power of two of the longer side, capped at 4096. So 600×300 becomes
                    // 1024×1024, and 5000×100 becomes 4096×4096.
                    if (texture.width != texture.height || !Mathf.IsPowerOfTwo(texture.width))
                    {
                        int newSize = Mathf.NextPowerOfTwo(Mathf.Max(texture.width, texture.height));
                        newSize = Mathf.Min(4096, newSize);
                        texture = Resize(texture, newSize, newSize);
                    }
                }

                // Bump sources become normal maps that stay readable, and the intermediate texture
                // is destroyed to free its memory.
                if (processingType == "bump")
                {
                    Texture2D old = texture;
                    texture = CreateNormalMapFromBumpMap(old, true);
                    UnityEngine.Object.Destroy(old);
                }
                else if (processingType == "cutout" || processingType == "cutoutInv")
                {
                    // If the cutout filename is _cutout, then we want to multiply the alpha of the 
                    // current texture by the inverse of the cutout texture as indicated by the user
                    Texture2D old = texture;
                    // Passing no colour texture keeps the image's own colours and takes alpha from
                    // its green channel.
                    texture = CreateAlphaFromCutout(old, null, processingType == "cutoutInv");
                    UnityEngine.Object.Destroy(old);
                }
            }

            bool doneWithProcedural = false;

            if (texture == null)
            {
                Debug.Log("GetTexture() fail " + filename + " " + textureType);
                return null;
            }

            // Render procedural filters
            if (filters.Count > 0)
            {
                // Filters draw at pixel resolution, so smaller sources are first upscaled to
                // 1024×1024.
                if (texture.width < 1024) // ensure we are not rendering low resolution textures
                    texture = Resize(texture, 1024, 1024);

                RenderProceduralFilters(filters, ref texture);
            }

            texture.filterMode = FilterMode.Trilinear;
            if (!doneWithProcedural)
            {
                // The transparency check must run before the next Apply, which frees the CPU copy
                // and would make GetPixel fail.
                if (mat.SwitchToCutoutWithAlphaIfTransparentTexture)
                    isTransparent = IsTextureTransparent(texture);
                // Uploads the pixels, regenerates mipmaps and makes the texture non-readable.
                texture.Apply(true, true);
            }

            return texture;
        }

        /// <summary>
        /// Derives a normal map from the green channel of a height image using Sobel-style
        /// differences: the direct neighbours weigh 0.5 and the diagonal pairs 0.25, with edges
        /// wrapped. Because oldMethod is true, only mip level 0 is converted and the loop exits
        /// after its first pass. Apply(true, ...) then regenerates the mip chain from that level,
        /// and readablePixels decides whether the CPU copy is kept.
        /// </summary>
        public static Texture2D CreateNormalMapFromBumpMap(Texture2D inputTexture, bool readablePixels)
        {
            Boolean oldMethod = true;
            Texture2D resTexture = new Texture2D(inputTexture.width, inputTexture.height, TextureFormat.ARGB32, true);

            for (int mip = 0; mip < inputTexture.mipmapCount; mip++)
            {
                Color[] cols = inputTexture.GetPixels(mip);
                // res starts as a copy of the source, so its length matches what SetPixels expects
                // for the level.
                Color[] res = inputTexture.GetPixels(mip);

                // The level size halves with each mip: 1024 at mip 0 is 256 at mip 2.
                int mipWidth = Mathf.FloorToInt(inputTexture.width * Mathf.Pow(2, -mip));
                int mipHeight = Mathf.FloorToInt(inputTexture.height * Mathf.Pow(2, -mip));

                for (int iy = 0; iy < mipHeight; ++iy)
                {
                    for (int ix = 0; ix < mipWidth; ++ix)
                    {
                        int ndx = ix + iy * mipWidth;
                        Color nc = new Color();

                        // right
                        nc.r = 0.5f * ((cols[accessIndex(ix - 1, iy, mipWidth, mipHeight)].g - cols[accessIndex(ix + 1, iy, mipWidth, mipHeight)].g))
                            + 0.25f * ((cols[accessIndex(ix - 1, iy - 1, mipWidth, mipHeight)].g - cols[accessIndex(ix + 1, iy - 1, mipWidth, mipHeight)].g)
                            + (cols[accessIndex(ix - 1, iy + 1, mipWidth, mipHeight)].g - cols[accessIndex(ix + 1, iy + 1, mipWidth, mipHeight)].g));

                        // up
                        nc.g = 0.5f * ((cols[accessIndex(ix, iy - 1, mipWidth, mipHeight)].g - cols[accessIndex(ix, iy + 1, mipWidth, mipHeight)].g))
                            + 0.25f * ((cols[accessIndex(ix - 1, iy - 1, mipWidth, mipHeight)].g - cols[accessIndex(ix - 1, iy + 1, mipWidth, mipHeight)].g)
                            + (cols[accessIndex(ix + 1, iy - 1, mipWidth, mipHeight)].g - cols[accessIndex(ix + 1, iy + 1, mipWidth, mipHeight)].g));

                        // z is whatever remains of a unit-length vector after the x and y slopes.
                        nc.b = Mathf.Sqrt(1 - (nc.r * nc.r + nc.g * nc.g));
                        nc.a = 1.0f;

                        // Map the normal vector [-1, 1] to [0, 1]
                        nc.r = nc.r * 0.5f + 0.5f;
                        nc.g = nc.g * 0.5f + 0.5f;
                        nc.b = nc.b * 0.5f + 0.5f;

                        // Inverse the gamma
                        nc = nc.gamma;
                        res[ndx] = nc;
                    }
                }
                if (oldMethod)
                {
                    resTexture.SetPixels(res);
                    break;
                }
                else
                {
                    resTexture.SetPixels(res, mip);
                }
            }

            // makeNoLongerReadable is the inverse of readablePixels.
            if (oldMethod)
                resTexture.Apply(true, !readablePixels);
            else
                resTexture.Apply(false, !readablePixels);

            return resTexture;
        }

        /**
         * If inputTexture is null, then the returned output image will have its original colors with a transparency determined by inputCutout (green's channel = 0 => transparent)
         * If inputTexture is defined, then the returned output image will have a size and colors defined by inputTexture with a transparency determined by inputCutout (green's channel = 0 => transparent).
         * If inputTexture is defined and not of the same size as inputCutout, inputCutout will be resized to match inputTexture
         */
        public static Texture2D CreateAlphaFromCutout(Texture2D inputCutout, Texture2D inputTexture = null, bool invertAlpha = false)
        {
            // The output size follows inputTexture when one is given, otherwise the cutout.
            Texture2D resTexture = null;
            Color[] originPixel = null;

            // Texture size determine the resolution, if no texture provided, size is equal to the cutout, 
            // otherwise we take the size of the texture
            if (inputTexture == null)
            {
                resTexture = new Texture2D(inputCutout.width, inputCutout.height, TextureFormat.ARGB32, true);
            }
            else
            {
                resTexture = new Texture2D(inputTexture.width, inputTexture.height, TextureFormat.ARGB32, true);
                if (inputCutout.width != resTexture.width || inputCutout.height != resTexture.height)
                {
                    // The cutout is copied into a new texture before resizing, so the caller's
                    // texture keeps its size.
                    Texture2D tempCutout = new Texture2D(inputCutout.width, inputCutout.height, TextureFormat.ARGB32, true);
                    tempCutout.SetPixels(inputCutout.GetPixels());
                    tempCutout.Resize(inputTexture.width, inputTexture.height);
                    inputCutout = tempCutout;
                }
                originPixel = inputTexture.GetPixels();
            }

            Color[] inCutoutPixel = inputCutout.GetPixels();
            var outputPixel = inputCutout.GetPixels();
            int width = inputCutout.width;
            int height = inputCutout.height;

            for (int iy = 0; iy < height; ++iy)
            {
                for (int ix = 0; ix < width; ++ix)
                {
                    int ndx = ix + iy * width;
                    // Colour comes from the texture when one was given, otherwise from the cutout
                    // itself. Either way alpha is the cutout's green value, or 1 − green when
                    // inverted, so green 0.25 gives alpha 0.25 or 0.75.
                    Color c = (originPixel == null) ? inCutoutPixel[ndx] : originPixel[ix + iy * width];
                    if (invertAlpha)
                    {
                        c.a = 1 - inCutoutPixel[ndx].g;
                    }
                    else
                    {
                        c.a = inCutoutPixel[ndx].g;
                    }
                    outputPixel[ndx] = c;
                }
            }

            resTexture.SetPixels(outputPixel);
            // Keeps the result readable, since GetTexture later samples it for transparency and
            // applies it again.
            resTexture.Apply(true, false);

            return resTexture;
        }

        // Checks for transparency, only 256 points though so not 100% accurate!
        public static Boolean IsTextureTransparent(Texture2D inputTexture)
        {
            // Samples a 16×16 grid of 256 pixels spread evenly over the image; for a 1024×512
            // texture, the sample x steps by 64 and y by 32.
            int w = inputTexture.width;
            int h = inputTexture.height;
            int stride = 16; // check only 16x16 sampling
            try
            {
                for (int y = 0; y < stride; y++)
                {
                    int px = y * h / stride;
                    for (int x = 0; x < stride; x++)
                    {
                        int py = x * w / stride;
                        // GetPixel takes x then y, so py supplies the x coordinate and px the y
                        // coordinate.
                        Color c = inputTexture.GetPixel(py, px);
                        // Any alpha other than exactly 1 counts, so one partly transparent sample
                        // is enough.
                        if (c.a != 1)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Failures, such as reading a non-readable texture, are logged and reported as
                // opaque.
                Debug.Log("IsTextureTransparent " + e.Message);
            }

            return false;
        }

        public static Texture2D GetInternalTexture(string name, bool isBumpmap)
        {
            var key = name + (isBumpmap ? "_BUMP" : "");
            if (!internalTextureCache.ContainsKey(key))
            {
                // Resources.Load runs once per key. A missing asset leaves null cached, so the
                // warning is logged once and later calls return null without retrying.
                internalTextureCache[key] = (Texture2D)Resources.Load(name);
                if (internalTextureCache[key] == null)
                    Debug.Log("Warning! missing " + name);
                else if (isBumpmap)
                {
                    var bumpSource = internalTextureCache[key];
                    // Passing false frees the CPU copy of the cached normal map after upload.
                    internalTextureCache[key] = CreateNormalMapFromBumpMap(bumpSource, false);
                }
                if (internalTextureCache[key] != null)
                    internalTextureCache[key].name = "Internal_" + key;
            }

            return internalTextureCache[key];
        }

        /// <summary>
        /// Runs the filters in the order they appear in the texture name; names other than "tran"
        /// and "tile" are skipped.
        /// </summary>
        private static void RenderProceduralFilters(List<proceduralFilter> filters, ref Texture2D tex)
        {
            bool bg = false;
            for (int i = 0; i < filters.Count; i++)
            {
                var filter = filters[i];
                if (filter.name == "tran")
                {
                    // "tran" needs four parameters. Blit's third argument is its UV scale and its
                    // fourth is the offset, so parameters 0–1 scale the UVs and parameters 2–3
                    // offset them, with the y offset raised by 1 − parameter 1. For example,
                    // parameters 1, 0.5, 0, 0 give scale (1, 0.5) and offset (0, 0.5).
                    Vector2 offset = new Vector2(filter.parameters[0], filter.parameters[1]);
                    Vector2 scale = new Vector2(filter.parameters[2], filter.parameters[3]);
                    scale.y += 1 - offset.y;
                    // Pushes pending CPU edits, such as those from an earlier tile filter, to the
                    // GPU so the blit sees them.
                    tex.Apply(false, false); // ensure we have an up-to-date image
                    tex.filterMode = FilterMode.Point;
                    RenderTexture rt = RenderTexture.GetTemporary(tex.width, tex.height);
                    rt.filterMode = FilterMode.Point;
                    RenderTexture.active = rt;
                    Graphics.Blit(tex, rt, offset, scale);
                    // Reads the transformed image back into the same texture, replacing it in
                    // place.
                    tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
                    tex.Apply(true, false);
                    RenderTexture.ReleaseTemporary(rt);
                    RenderTexture.active = null;
                }
                else if (filter.name == "tile")
                {
                    // "tile" needs ten parameters: logo size, RGBA colour, repeat counts and
                    // scroll. Sizes and scroll are in texture-width units.
                    Vector2 logoSize = new Vector2(filter.parameters[0], filter.parameters[1]);
                    Color logoColor = new Color(filter.parameters[2], filter.parameters[3], filter.parameters[4], filter.parameters[5]);
                    Vector2 repeat = new Vector2(filter.parameters[6], filter.parameters[7]);
                    Vector2 scroll = new Vector2(filter.parameters[8], filter.parameters[9]);

                    Color32[] pixels = tex.GetPixels32();
                    Color32 col = logoColor;
                    Vector2 halfSize = logoSize * .5f; // use for AABB collision
                    // Width is used for rows and columns alike, which relies on the square
                    // textures GetTexture produces.
                    int stride = tex.width;

                    bool[] renderColumn = new bool[stride];
                    bool[] renderRow = new bool[stride];

                    for (int i1 = 0; i1 < stride; i1++)
                    {
                        // Adding 1 keeps the argument positive for scroll values above −1, because
                        // the C# float remainder keeps the sign of the dividend. A column is drawn
                        // when it lies within half the logo width of a band centre.
                        if (distanceToRepeat((i1 / (float)stride) + 1f + scroll.x, repeat.x) < halfSize.x)
                            renderColumn[i1] = true;

                        if (distanceToRepeat((i1 / (float)stride) + 1f + scroll.y, repeat.y) < halfSize.y)
                            renderRow[i1] = true;
                    }

                    // Rows are blended in full first. Columns then skip rows already drawn, so a
                    // semi-transparent colour is blended only once where bands cross.
                    for (int iRow = 0; iRow < stride; iRow++)
                    {
                        if (renderRow[iRow])
                            BlendPixelRow(iRow, col, pixels, stride);
                    }

                    for (int iColumn = 0; iColumn < stride; iColumn++)
                    {
                        if (renderColumn[iColumn])
                            BlendPixelColumn(iColumn, col, renderRow, pixels, stride, 0, stride);
                    }

                    tex.SetPixels32(pixels);

                    bg = true;
                }
            }
            // Only tile writes CPU-side pixels without uploading them, so the final Apply runs
            // only when a tile filter ran.
            if (bg)
                tex.Apply(true, false);
        }
        /// <summary>
        /// Returns the distance from x to the nearest band centre, with centres at multiples of
        /// 1/repeats. With repeats 4 and x 0.3: (1.2 + 0.5) % 1 = 0.7, |0.5 − 0.7| = 0.2, and
        /// dividing by 4 gives 0.05, the gap to the centre at 0.25.
        /// </summary>
        static float distanceToRepeat(float x, float repeats)
        {
            return Mathf.Abs(0.5f - ((x * repeats + 0.5f) % 1f)) / repeats;
        }

        public static void BlendPixelRow(int rowId, Color32 col, Color32[] dest, int stride, int columnStart = 0, int columnEnd = -1)
        {
            // −1 means the row runs to its end.
            if (columnEnd == -1) { columnEnd = stride; }

            int rowOffset = rowId * stride;

            // Fully opaque colours overwrite. Others are interpolated by alpha/255, so alpha 128
            // moves each pixel about halfway (factor ≈ 0.502) toward the colour.
            if (col.a == 255)
            {
                for (int i = columnStart; i < columnEnd; i++)
                {
                    int iFull = rowOffset + i;
                    dest[iFull] = col;
                }
            }
            else
            {
                float factor = col.a / 255f;
                for (int i = columnStart; i < columnEnd; i++)
                {
                    int iFull = rowOffset + i;
                    Color32 pixel = dest[iFull];
                    dest[iFull] = Color32.LerpUnclamped(pixel, col, factor);
                }
            }
        }

        /// <summary>
        /// Blends like BlendPixelRow, but down one column between rowStart and rowEnd. Rows flagged
        /// in rows are skipped, so pixels already covered by a row band are not blended twice.
        /// </summary>
        public static void BlendPixelColumn(int columnId, Color32 col, bool[] rows, Color32[] dest, int stride, int rowStart, int rowEnd)
        {
            if (col.a == 255)
            {
                for (int i = rowStart; i < rowEnd; i++)
                {
                    if (!rows[i])
                    {
                        int iFull = i * stride + columnId;
                        dest[iFull] = col;
                    }
                }
            }
            else
            {
                float factor = col.a / 255f;
                for (int i = rowStart; i < rowEnd; i++)
                {
                    if (!rows[i])
                    {
                        int iFull = i * stride + columnId;
                        Color32 pixel = dest[iFull];
                        dest[iFull] = Color32.LerpUnclamped(pixel, col, factor);
                    }
                }
            }
        }
    }
}
