/*
 * Turns WelmeTor source materials into Unity materials for a scene builder, and loads, converts
 * and caches the textures they need. OnSceneBuilderStart clears the texture caches and the
 * per-scene material library, and it must run before OnSceneBuilderRequestMaterial,
 * TryGetCachedMaterial or ApplyMaterialConversion, which read that library and the stored
 * welmetor. A request converts the source into WelmeTorMaterialData and builds main and bump
 * textures through CreateUnityTexture and GetTexture. It then passes both to the ShaderBackend
 * delegate, which configures the Unity material. Textures are decoded from the WelmeTor's assets,
 * squared to a power of two, optionally made into normal maps or alpha cutouts, and altered by
 * procedural filters encoded in the texture name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using WelmeTor.Format;
using WelmeTor.Format.Resources;
using System.Globalization;
using System.IO;
using UnityEngine.Assertions;
using Material = UnityEngine.Material;
using Color = UnityEngine.Color;

namespace WelmeTor.Viewer
{
	public class MaterialConverterV2 : WelmeTor.Format.Resources.MaterialConverterDebug
	{
		/// <summary>
		/// Built-in textures loaded from Resources, keyed by name plus "_BUMP" when converted to a
		/// normal map. OnSceneBuilderStart clears the other two caches but not this one, so these
		/// entries outlive a scene.
		/// </summary>
		private static Dictionary<string, Texture2D> internalTextureCache = new Dictionary<string, Texture2D>();
		/// <summary>
		/// Decoded textures keyed by GetTexture's cacheName; only results built with readablePixels
		/// false are stored here.
		/// </summary>
		private static Dictionary<string, Texture2D> textureCache = new Dictionary<string, Texture2D>();
		/// <summary>
		/// Transparency results under the same keys, filled only when a caller asked GetTexture to
		/// check for transparency.
		/// </summary>
		private static Dictionary<string, TextureMetaData.IsTransparent> textureTransparencyCache = new Dictionary<string, TextureMetaData.IsTransparent>();


		/// <summary>
		/// Configures outMaterial from the converted data and its textures; it is called once per
		/// conversion in CreateUnityMaterialAndTextures.
		/// </summary>
		public delegate void ShaderBackend_CreateShaderFunc(WelmeTorMaterialData inMat, ResourceDependenciesForMaterial resources, Material outMaterial, BlendModePortable mode);

		/// <summary>
		/// Called with isInUse true when a material is added to the library and false for each
		/// library material in ClearLibrary; the returned material is ignored here.
		/// </summary>
		public delegate Material RegisterMaterialUsageFunc(Material material, bool isInUse, bool isRuntimeCreated);

		private delegate Material createMaterialFunc(WelmeTor.Format.Resources.Material m);

		public ShaderBackend_CreateShaderFunc ShaderBackend;
		public RegisterMaterialUsageFunc RegisterMaterialUsage;

		/// <summary>
		/// Set once any converted material comes from a source other than SketchUp; nothing shown
		/// here resets it.
		/// </summary>
		public bool ParsedNonSketchupMaterials;


		/// <summary>
		/// These overloads narrow the format's double components to the float fields of Unity's
		/// types.
		/// </summary>
		static public Color FromPortable(WelmeTor.Format.Resources.Geometry.Color c)
		{
			return new Color((float)c.r, (float)c.g, (float)c.b, (float)c.a);
		}

		static public Vector2 FromPortable(WelmeTor.Format.Resources.Geometry.Vector2 v)
		{
			return new Vector2((float)v.X, (float)v.Y);
		}

		static public Vector3 FromPortable(WelmeTor.Format.Resources.Geometry.Vector3 v)
		{
			return new Vector3((float)v.X, (float)v.Y, (float)v.Z);
		}

		static public Vector4 FromPortable(WelmeTor.Format.Resources.Geometry.Vector4 v)
		{
			return new Vector4((float)v.X, (float)v.Y, (float)v.Z, (float)v.W);
		}



		private Dictionary<string, createMaterialFunc> revitMaterialTypes;

		public MaterialConverterV2(ShaderBackend_CreateShaderFunc backend, RegisterMaterialUsageFunc registerMaterialUsage)
		{
			this.ShaderBackend = backend;
			this.RegisterMaterialUsage = registerMaterialUsage;

			// The callbacks are static, so constructing any converter routes the base class's
			// debug output to Unity's console for all instances.
			MaterialConverterDebug.DebugLogCallback = Debug.Log;
			MaterialConverterDebug.DebugLogWarningCallback = Debug.LogWarning;

		}

		/// <summary>
		/// Loads a named texture from Unity Resources once and caches it. With isBumpmap the loaded
		/// height map is replaced by a normal map and cached under a separate key, so the same name
		/// can be had both ways. A missing resource is logged and cached as null, so later calls
		/// return null without trying to load it again.
		/// </summary>
		static public Texture2D GetInternalTexture(string name, bool isBumpmap)
		{
			string key = name + ((isBumpmap) ? "_BUMP" : "");

			if (!internalTextureCache.ContainsKey(key))
			{
				internalTextureCache[key] = (Texture2D)Resources.Load(name);

				if (internalTextureCache[key] == null)
				{
					Debug.Log("Warning! missing " + name);
				}
				else if (isBumpmap)
				{
					Texture2D bumpMap = internalTextureCache[key];
					internalTextureCache[key] = CreateNormalMapFromBumpMap(bumpMap, false);
				}

				if (internalTextureCache[key] != null)
				{
					internalTextureCache[key].name = "Internal_" + key;
				}
			}


			return internalTextureCache[key];
		}


		/// <summary>
		/// Scales the source by blitting it through a temporary render texture with bilinear
		/// filtering, then reads the result back into a new RGBA texture with mipmaps. The source's
		/// filterMode is changed, and the source stays alive for the caller to destroy.
		/// RenderTexture.active is reset to null, not to its earlier value.
		/// </summary>
		public static Texture2D Resize(Texture2D source, int newWidth, int newHeight)
		{
			source.filterMode = FilterMode.Bilinear;
			RenderTexture rt = RenderTexture.GetTemporary(newWidth, newHeight);
			rt.filterMode = FilterMode.Bilinear;
			RenderTexture.active = rt;
			Graphics.Blit(source, rt);
			Texture2D nTex = new Texture2D(newWidth, newHeight);
			nTex.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
			nTex.Apply(true, false);
			RenderTexture.active = null;
			RenderTexture.ReleaseTemporary(rt);
			return nTex;
		}

		/// <summary>
		/// Replaces each invalid filename character and each dot with an underscore. For example,
		/// "a/b.png" becomes "a_b.png" after the first join and "a_b_png" after the second.
		/// </summary>
		public static string GetSafeFilename(string filename)
		{
			return string.Join("_", (string.Join("_", filename.Split(System.IO.Path.GetInvalidFileNameChars()))).Split('.'));
		}

		static public string _cacheDirPath = null;
		/// <summary>
		/// The directory is computed from the first WelmeTor passed and reused for later calls with
		/// any WelmeTor, until _cacheDirPath is set back to null. Prepending "" turns a null
		/// ContainingDirectory into an empty string, giving a relative TextureCache path.
		/// </summary>
		public static String GetTextureCachePath(WelmeTor.Format.WelmeTor welmetor)
		{
			if (_cacheDirPath == null)
			{
				String cachePath = "TextureCache";

				_cacheDirPath = System.IO.Path.Combine("" + welmetor.ContainingDirectory, cachePath);

				if (!Directory.Exists(_cacheDirPath))
				{
					Directory.CreateDirectory(_cacheDirPath);
				}
			}

			return _cacheDirPath;
		}

		/// <summary>
		/// Paints columns columnStart up to, but not including, columnEnd of one row in a row-major
		/// pixel array; a columnEnd of -1 means the full stride. Opaque colors overwrite the
		/// pixels, and other colors lerp each pixel toward the color by alpha/255. For example,
		/// alpha 128 moves a black pixel about halfway to the color.
		/// </summary>
		public static void BlendPixelRow(int rowId, Color32 col, Color32[] dest, int stride, int columnStart = 0, int columnEnd = -1)
		{
			if (columnEnd == -1)
			{
				columnEnd = stride;
			}

			int rowStartIndex = rowId * stride;
			if (col.a == 255)
			{
				for (int i = columnStart; i < columnEnd; i++)
				{
					int slot = rowStartIndex + i;
					dest[slot] = col;
				}
			}
			else
			{
				float colA = (float)col.a / (float)255;
				for (int i = columnStart; i < columnEnd; i++)
				{
					int slot = rowStartIndex + i;
					Color32 source = dest[slot];
					dest[slot] = Color32.LerpUnclamped(source, col, colA);
				}

			}

		}

		/// <summary>
		/// Does the same for one column over rows rowStart to rowEnd-1, skipping rows flagged true
		/// in rows. RenderProceduralFilters passes the rows BlendPixelRow already painted, so
		/// crossings are not tinted twice.
		/// </summary>
		public static void BlendPixelColumn(int columnId, Color32 col, bool[] rows, Color32[] dest, int stride, int rowStart, int rowEnd)
		{
			if (col.a == 255)
			{
				for (int i = rowStart; i < rowEnd; i++)
				{
					if (!rows[i])
					{
						int slot = i * stride + columnId;
						dest[slot] = col;
					}
				}
			}
			else
			{
				float colA = (float)col.a / (float)255;
				for (int i = rowStart; i < rowEnd; i++)
				{
					if (!rows[i])
					{
						int slot = i * stride + columnId;
						Color32 source = dest[slot];
						dest[slot] = Color32.LerpUnclamped(source, col, colA);
					}
				}

			}

		}

		/// <summary>
		/// Returns a texture for imageName processed as whichType: "bump", "cutout", "cutoutInv",
		/// or anything else for plain color. Unless readablePixels is set, it reads from and fills
		/// textureCache. With readablePixels the result skips the cache, the transparency check and
		/// the final non-readable Apply, so its pixels stay readable for CreateAlphaFromCutout, and
		/// the caller owns it.
		/// </summary>
		public Texture2D GetTexture(string imageName, WelmeTor.Format.WelmeTor welmetor, string whichType, string cutOutColorInputName, TextureMetaData outMeta, int debug_mat_id, bool checkForTransparency = false, bool readablePixels = false)
		{
			if (outMeta != null)
			{
				outMeta.init();
			}

			Texture2D result = null;
			// The key combines the safe image name, the type and the safe cutout color name. For
			// example, "wood.png", "bump" and "" give "wood_png__bump__".
			string cacheName = GetSafeFilename(imageName) + "__" + whichType + "__" + GetSafeFilename(cutOutColorInputName);

			if (!readablePixels)
			{
				if (textureCache.ContainsKey(cacheName))
				{
					TextureMetaData.IsTransparent cachedTransparency;
					if (checkForTransparency && textureTransparencyCache.TryGetValue(cacheName, out cachedTransparency))
					{
						outMeta.transparent = cachedTransparency;
					}
					return textureCache[cacheName];
				}
			}

			string separator = MaterialConverterDebug.TextureFilenameSeparator;

			// Process procedural filters
			List<proceduralFilter> filters = new List<proceduralFilter>();

			// A name that starts with the separator encodes filters. After splitting, pieces[0] is
			// empty, pieces[1] is the real image name, and each later piece is a filter name
			// followed by space-separated numbers, parsed with the invariant culture.
			if (!string.IsNullOrEmpty(imageName) && imageName.Substring(0, separator.Length) == separator)
			{
				var pieces = imageName.Split(new string[] { separator }, System.StringSplitOptions.None);
				imageName = pieces[1];

				for (int i = 2; i < pieces.Length; ++i)
				{
					proceduralFilter filter = new proceduralFilter();
					var pieceParms = pieces[i].Split(new char[] { ' ' });

					filter.name = pieceParms[0];
					for (int pi = 1; pi < pieceParms.Length; ++pi)
					{
						filter.parameters.Add(float.Parse(pieceParms[pi], NumberFormatInfo.InvariantInfo));
					}

					filters.Add(filter);
				}
			}

			// Get image data
			if (imageName == "NO_TEXTURE_SOURCE")
			{
				// This name skips the asset lookup and yields a fresh 1024x1024 texture, the size
				// procedural filters work at.
				result = new Texture2D(1024,1024);
			}
			else
			{

				List<byte[]> foundData;
				welmetor.GetAssets(out foundData, imageName, "|");

				// Only the first non-null asset data found is decoded.
				byte[] firstFoundData = foundData.FirstOrDefault(t => t != null);

				if (firstFoundData != null)
				{
					// LoadImage replaces the 8x8 placeholder size with the image's own dimensions.
					result = new Texture2D(8, 8);
					result.LoadImage(firstFoundData);

					if (result != null)
					{
						{
							// Non-square or non-power-of-two images are resampled to a square
							// whose side is the next power of two of the larger side, capped at
							// 4096. For example, 300x200 becomes 512x512 and 5000x3000 becomes
							// 4096x4096.
							if (result.width != result.height
								|| !Mathf.IsPowerOfTwo(result.width)
								)
							{
								int possibleWidth = Mathf.NextPowerOfTwo(Mathf.Max(result.width, result.height));
								possibleWidth = Mathf.Min(4096, possibleWidth);
								Texture2D resizeSource = result;
								result = Resize(resizeSource, possibleWidth, possibleWidth);
								GameObject.Destroy(resizeSource);
							}
						}
					}

					if (whichType == "bump")
					{
						Texture2D temp = result;
						result = CreateNormalMapFromBumpMap(temp, true);
						GameObject.Destroy(temp);
					}
					else if (whichType == "cutout" || whichType == "cutoutInv")
					{
						// The cutout's color comes from a recursive, uncached, readable load of
						// cutOutColorInputName, destroyed once its pixels are copied. If that load
						// gives null, CreateAlphaFromCutout uses white.
						Texture2D colorTex = GetTexture(cutOutColorInputName, welmetor, "", "", null, debug_mat_id, false, true);
						Texture2D temp = result;
						result = CreateAlphaFromCutout(temp, colorTex, whichType == "cutoutInv");
						GameObject.Destroy(temp);
						if (colorTex)
						{
							GameObject.Destroy(colorTex);
						}
					}
				}
				else if (imageName == "")
				{
					Debug.Log("GetTexture() texture name is emptystring " + debug_mat_id);
				}
				else
				{
					Debug.Log("GetTexture() Missing texture? " + imageName);
				}
			}

			if (result == null)
			{
				Debug.Log("GetTexture() fail " + imageName + " " + cutOutColorInputName);
			}
			else
			{


				// Apply procedural filters

				if (filters.Count > 0)
				{
					// Filters work on textures at least 1024 wide, so smaller results are upscaled
					// to 1024x1024 first.
					if (result.width < 1024)
					{
						Texture2D resizeSource = result;
						result = Resize(resizeSource, 1024, 1024);
						GameObject.Destroy(resizeSource);
					}
					RenderProceduralFilters(filters, ref result);
				}

				result.filterMode = FilterMode.Trilinear;

				if (!readablePixels)
				{
					if (checkForTransparency)
					{
						// Transparency is sampled before Apply(true, true) makes the pixels
						// unreadable. It is stored so that a later cache hit can report it without
						// sampling again.
						outMeta.transparent = (IsTextureTransparent(result)) ? MaterialConverterV2.TextureMetaData.IsTransparent.Yes : MaterialConverterV2.TextureMetaData.IsTransparent.No;
						textureTransparencyCache[cacheName] = outMeta.transparent;
					}
					result.Apply(true, true);
					textureCache[cacheName] = result;
				}
			}

			if (result != null)
			{
				// The cache key doubles as the texture's name, including for uncached readable
				// results.
				result.name = cacheName;
			}

			return result;
		}
		/// <summary>
		/// Render procedual filters to textures
		/// </summary>
		private void RenderProceduralFilters(List<proceduralFilter> filters, ref Texture2D tex)
		{
			// applyAfter defers one Apply for tile filters, which only change the CPU pixel array.
			// A tran filter applies at once, because its blit needs pending CPU changes uploaded
			// first and its readback must be uploaded again.
			bool applyAfter = false;
			// Execute filters in order
			for (int i = 0; i < filters.Count; ++i)
			{
				proceduralFilter filter = filters[i];

				// tran takes scale x,y and offset x,y. The y offset is shifted by 1 - scale.y, so
				// a scale of 0.5 with offset 0 samples the top half of the source instead of the
				// bottom.
				if (filter.name == "tran")
				{
					var scale = new Vector2(filter.parameters[0], filter.parameters[1]);
					var offset = new Vector2(filter.parameters[2], filter.parameters[3]);

					offset.y += 1.0f - scale.y;

					// Setup
					tex.Apply(false, false);
					tex.filterMode = FilterMode.Bilinear;

					// prepare
					RenderTexture renderTexture = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
					renderTexture.filterMode = FilterMode.Bilinear;
					RenderTexture.active = renderTexture;

					Graphics.Blit(tex, renderTexture, scale, offset);

					tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
					tex.Apply(true, false);

					RenderTexture.ReleaseTemporary(renderTexture);
					RenderTexture.active = null;
				}
				else if (filter.name == "tile")
				{
					// tile needs ten numbers in order: band width x,y, tint RGBA, repeat counts
					// x,y and offset x,y.
					var tile = new Vector2(filter.parameters[0], filter.parameters[1]);
					var tint = new Color(filter.parameters[2], filter.parameters[3], filter.parameters[4], filter.parameters[5]);
					var repeats = new Vector2(filter.parameters[6], filter.parameters[7]);
					var offset = new Vector2(filter.parameters[8], filter.parameters[9]);


					Color32[] colors = tex.GetPixels32();

					Color col = tint;

					Vector2 halfTile = tile * 0.5f;

					int stride = tex.width;
					// rowOpaque marks column indices whose distance to the nearest repeat centre,
					// using the x parameters, is under half the band width; colOpaque marks rows
					// using the y parameters. For example, repeats.x 4 and tile.x 0.05 give four
					// vertical bands, each 0.05 of the width wide. Width is the stride on both
					// axes, which relies on the texture being square.
					bool[] rowOpaque = new bool[stride];
					bool[] colOpaque = new bool[stride];
					for (int index = 0; index < stride; ++index)
					{
						if (distanceToRepeat((index / (float)stride) + 1.0f + offset.x, repeats.x) < halfTile.x) rowOpaque[index] = true;
						if (distanceToRepeat((index / (float)stride) + 1.0f + offset.y, repeats.y) < halfTile.y) colOpaque[index] = true;
					}

					// Horizontal bands are painted across whole rows first. The vertical bands
					// then skip those rows, so a crossing is tinted once, not twice.
					for (int rowId = 0; rowId < stride; rowId++)
					{
						if (colOpaque[rowId])
						{
							BlendPixelRow(rowId, col, colors, stride);
						}
					}

					for (int colId = 0; colId < stride; colId++)
					{
						if (rowOpaque[colId])
						{
							BlendPixelColumn(colId, col, colOpaque, colors, stride, 0, stride);
						}
					}

					tex.SetPixels32(colors);

					applyAfter = true;
				}
			}

			if (applyAfter)
				tex.Apply(true, false);
		}

		/// <summary>
		/// return taxi cab distsnce from repeat
		/// 
		/// Ex. x = [0.10 to 0.9] centered around 0.5 gives value away from zero to one away from zero (taxi map)
		///     x = [0.25 to 0.75] centered around 0.5 gives value away from zero to 0.25 away from zero
		///     x = 0.76,  repeas == 1; value is 0.24
		///     x = 1.10,  repeas == 1; value is 0.10
		/// </summary>
		private float distanceToRepeat(float x, float repeats)
		{
			// Adding 0.5 before the modulo puts zero at each multiple of 1/repeats, and dividing
			// by repeats converts back to texture units. The caller adds 1.0 so that x stays
			// positive for offsets above -1, where % gives a proper fraction.
			return Mathf.Abs(0.5f - ((x * repeats + 0.5f) % 1.0f)) / repeats;
		}

		/// <summary>
		/// Textures from the source file (IsOriginal) go through GetTexture using the welmetor
		/// stored by OnSceneBuilderStart; others are built-in Resources textures. Null data or an
		/// empty name yields null.
		/// </summary>
		private Texture2D CreateUnityTexture(WelmeTorTextureData d, TextureMetaData outMeta, bool checkForTransparency, int debug_mat_id)
		{
			Texture2D output = null;

			// Create texture accordingly
			if (d != null && d.TextureName != "")
			{
				if (d.IsOriginal)
				{
					output = GetTexture(d.TextureName, welmetor, d.GetTypeAsString(), d.CutOutColorInputName, outMeta, debug_mat_id, checkForTransparency);
				}
				else
				{
					output = GetInternalTexture(d.TextureName, d.Type == WelmeTorTextureData.TextureType.Bump);
				}
			}

			return output;
		}


		/// <summary>
		/// Textures handed to ShaderBackend together with the material data.
		/// </summary>
		public class ResourceDependenciesForMaterial
		{
			public Texture2D MainTex;
			public Texture2D BumpTex;
		}

		private void CreateResourceDependenciesForMaterial(WelmeTor.Format.WelmeTor welmetor, WelmeTorMaterialData m, Material outMaterial)
		{

		}

		/// <summary>
		/// Only the main texture is checked for transparency. If the data allows it and that
		/// texture turns out transparent, the blend mode becomes Cutout before the backend sees it.
		/// </summary>
		private void CreateUnityMaterialAndTextures(WelmeTor.Format.WelmeTor welmetor, WelmeTorMaterialData m, Material outMaterial, int id)
		{
			ResourceDependenciesForMaterial resources = new ResourceDependenciesForMaterial();
			TextureMetaData texMeta = new TextureMetaData();

			resources.MainTex = CreateUnityTexture(m.MainTex, texMeta, m.SwitchToCutoutWithAlphaIfTransparentTexture, id);
			resources.BumpTex = CreateUnityTexture(m.BumpMap, null, false, id);

			if (m.SwitchToCutoutWithAlphaIfTransparentTexture && texMeta.transparent == TextureMetaData.IsTransparent.Yes)
			{
				m.Mode = BlendModePortable.Cutout;
			}

			#region Support for bump/normalmap in lieu of bumpmap texture
			float fac = 0.8f;
			// When the bump amount is zero or no bump texture loaded, a built-in noise bump map is
			// used, with BumpAmount set to 0.8 times opacity; for example, opacity 0.5 gives 0.4.
			// The backend therefore gets a bump texture unless that resource is missing.
			if ((m.BumpAmount == 0) || (resources.BumpTex == null))
			{
				m.BumpAmount = fac * m.Opacity;
				resources.BumpTex = GetInternalTexture("noise-bump-fallback", true);
			}
			#endregion

			ShaderBackend(m, resources, outMaterial, m.Mode);
			outMaterial.name = m.Name;
		}



		/// <summary>
		/// Used both for first requests and by ApplyMaterialConversion, so a library material can
		/// be rebuilt in place from its source.
		/// </summary>
		private void ConvertMaterial(int id, Material outMaterial, WelmeTor.Format.Resources.Material m, WelmeTor.Format.WelmeTor welmetor, out bool isTransparent)
		{
			WelmeTorMaterialData dat = new WelmeTorMaterialData();
			ConvertMaterialToWelmeTorMaterialData(id, dat, m, out isTransparent);


			// A null source still goes through conversion; it just cannot set
			// ParsedNonSketchupMaterials.
			if (m != null && m.Source.Type != WelmeTor.Format.Source.Types.SketchUp)
			{
				ParsedNonSketchupMaterials = true;
			}


			CreateUnityMaterialAndTextures(welmetor, dat, outMaterial, id);
		}

		WelmeTor.Format.WelmeTor welmetor;
		/// <summary>
		/// Unregisters every material of the previous library, then starts an empty one. Textures
		/// in the cleared caches are only dropped from the dictionaries, not destroyed here.
		/// </summary>
		public void OnSceneBuilderStart(object sender, WelmeTor.Format.WelmeTor welmetor)
		{
			MaterialConverterV2.textureCache.Clear();
			MaterialConverterV2.textureTransparencyCache.Clear();

			this.ClearLibrary();

			this.currentLibrary = new Dictionary<int, LibraryItem>();
			this.welmetor = welmetor;
		}
		private Dictionary<int, LibraryItem> currentLibrary;

		private void ClearLibrary()
		{
			if (this.currentLibrary != null)
			{
				if (this.RegisterMaterialUsage != null)
				{
					foreach (var l in this.currentLibrary.Values)
					{
						this.RegisterMaterialUsage(l.destination, false, true);
					}
				}
			}
		}


		/// <summary>
		/// Returns a new list, so later requests do not change it; the list is empty before
		/// OnSceneBuilderStart.
		/// </summary>
		public List<Material> GetAllCurrentMaterials()
		{
			List<Material> result = new List<Material>();

			if (this.currentLibrary != null)
			{
				foreach (var l in this.currentLibrary.Values)
				{
					result.Add(l.destination);
				}
			}

			return result;
		}

		/// <summary>
		/// currentLibrary must exist, so call this only after OnSceneBuilderStart.
		/// </summary>
		public bool TryGetCachedMaterial(int matId, out Material mat)
		{
			LibraryItem last;
			if (currentLibrary.TryGetValue(matId, out last))
			{
				mat = last.destination;
				return true;
			}
			mat = null;
			return false;
		}



		/// <summary>
		/// Each id is converted once per scene. A repeated request returns the library material,
		/// even if its first conversion failed, with isTransparent false.
		/// </summary>
		public Material OnSceneBuilderRequestMaterial(object sender, WelmeTor.Format.WelmeTor welmetor, int materialId, out bool isTransparent)
		{
			isTransparent = false;

			LibraryItem last;
			if (currentLibrary.TryGetValue(materialId, out last))
			{
				return last.destination;
			}

			// Create a new material and link it's creation instructions with its source material
			Material material = new Material(Shader.Find("Custom/Unlit Color"));

			WelmeTor.Format.Resources.Material sourceMaterial = null;
			welmetor.GetMaterial(out sourceMaterial, materialId);

			if (sourceMaterial == null)
			{
				// A missing source is only logged; conversion still runs with null.
				Debug.Log("Warning, Material is NULL (Requested Material is not supplied) " + materialId);
			}

			try
			{
				// The entry is added before conversion, so it stays in the library even if
				// conversion throws.
				currentLibrary[materialId] = new LibraryItem() { destination = material, source = sourceMaterial };

				ConvertMaterial(materialId, material, sourceMaterial, welmetor, out isTransparent);


				if (this.RegisterMaterialUsage != null)
				{
					this.RegisterMaterialUsage(material, true, true);
				}

				return material;
			}
			catch (System.Exception e)
			{
				// debug is fixed to false, so a failure takes the else branch. There a grey,
				// opaque, untextured material named after the error is built through the same
				// texture and backend path and then registered.
				bool debug = false;
				string debugReportEnvelope = "Material fail " + materialId + "\n\n" + e.Message;	//fold this entire string into the name of the debug material so we can punch it up on a debug build
				Debug.LogWarning("Material fail " + materialId + "\n\n" + e.Message + "\n\n" + e.StackTrace);
				
				if (debug)
				{
					material.name = debugReportEnvelope;
					material.color = new Color(1.0f, 0.7f, 0.1f);
				}
				else
				{
					currentLibrary[materialId] = new LibraryItem() { destination = material, source = sourceMaterial };
					WelmeTorMaterialData dat = new WelmeTorMaterialData();
					dat.Init(BlendModePortable.Opaque);
					dat.Name = debugReportEnvelope;
					dat.Color = new WelmeTor.Format.Resources.Geometry.Color(0.5f, 0.5f, 0.5f, 1.0f);
					dat.MainTexAmount = 0.0f;
					dat.MaterialSource = WelmeTor.Format.Source.Types.NONE;
					CreateUnityMaterialAndTextures(welmetor, dat, material, materialId);

					if (this.RegisterMaterialUsage != null)
					{
						this.RegisterMaterialUsage(material, true, true);
					}
				}
				return material;
			}
		}


		/// <summary>
		/// Reconverts every library material in place using the welmetor from OnSceneBuilderStart.
		/// Unlike a first request, it neither calls RegisterMaterialUsage nor catches errors.
		/// </summary>
		public void ApplyMaterialConversion()
		{
			foreach (var kvp in this.currentLibrary)
			{
				bool mIsTransparent  = false;
				ConvertMaterial(kvp.Key, kvp.Value.destination, kvp.Value.source, welmetor, out mIsTransparent);
			}
		}
		/// <summary>
		/// Pairs a source material with the Unity material built from it, so the pair can be
		/// reconverted later.
		/// </summary>
		private struct LibraryItem
		{
			public WelmeTor.Format.Resources.Material source;
			public Material destination;
		}



		/// <summary>
		/// Divides each mip level's RGB by that level's average colour and scales by 0.5, so the
		/// average maps to 0.5 grey; a pixel with twice the average red gets red 1.0. Alpha is
		/// untouched, and the texture must be readable.
		/// </summary>
		public static void RemoveBaseColor(Texture2D inputTexture)
		{
			for (int mipmap = 0; mipmap < inputTexture.mipmapCount; mipmap++)
			{
				Color averageColor = new Color(0, 0, 0);
				Color[] pix = inputTexture.GetPixels(mipmap);
				for (int i = 0; i < pix.Length; i++)
				{
					averageColor += pix[i];
				}
				averageColor /= (float)pix.Length;
				for (int i = 0; i < pix.Length; i++)
				{
					pix[i].r = 0.5f * pix[i].r / averageColor.r;
					pix[i].g = 0.5f * pix[i].g / averageColor.g;
					pix[i].b = 0.5f * pix[i].b / averageColor.b;
				}
				inputTexture.SetPixels(pix, mipmap);
			}
			inputTexture.Apply();
		}


		/// <summary>
		/// Wraps coordinates so neighbours past an edge come from the opposite side. For example, x
		/// -1 with w 8 maps to column 7; this holds for offsets from -w upward.
		/// </summary>
		static int accessIndex(int x, int y, int w, int h)
		{
			return ((x + w) % w) + (((y + h) % h) * w);
		}


		/// <summary>
		/// The output takes RGB from inputTexture, or white without it, and alpha from the cutout's
		/// green channel, inverted when invertAlpha is set. For example, green 0.2 gives alpha 0.2,
		/// or 0.8 when inverted. A cutout of a different size is first resized to the colour
		/// texture's size.
		/// </summary>
		public static Texture2D CreateAlphaFromCutout(Texture2D inputCutout, Texture2D inputTexture = null, bool invertAlpha = false)
		{
			Texture2D outputTexture = null;

			Color[] altpix = null;

			if (inputTexture == null)
			{
				outputTexture = new Texture2D(inputCutout.width, inputCutout.height, TextureFormat.ARGB32, true);
			}
			else
			{
				outputTexture = new Texture2D(inputTexture.width, inputTexture.height, TextureFormat.ARGB32, true);
				if ((inputCutout.width != outputTexture.width) || (inputCutout.height != outputTexture.height))
				{
					Texture2D scaled = Resize(inputCutout, inputTexture.width, inputTexture.height);
					inputCutout = scaled;
				}
				altpix = inputTexture.GetPixels();
			}

			Color[] originalPixels = inputCutout.GetPixels();
			Color[] outputPixels = inputCutout.GetPixels();
			int w = inputCutout.width;
			int h = inputCutout.height;

			for (int i = 0; i < h; i++)
			{
				for (int j = 0; j < w; j++)
				{
					int i_0 = j + (i * w);
					Color c = (altpix == null) ? Color.white : altpix[i_0];
					if (invertAlpha)
					{
						c.a = 1.0f - originalPixels[i_0].g;
					}
					else
					{
						c.a = originalPixels[i_0].g;
					}

					outputPixels[i_0] = c;
				}
			}

			outputTexture.SetPixels(outputPixels);
			outputTexture.Apply(true, false);

			return outputTexture;
		}

		/// <summary>
		/// When true, generated normal-map colours are converted with Color.gamma before they are
		/// stored.
		/// </summary>
		private static bool projectUsesLinearSpace = true;


		public class TextureMetaData
		{
			public enum IsTransparent { No, Yes, Unknown }
			public IsTransparent transparent;

			public void init()
			{
				transparent = IsTransparent.Unknown;
			}
		}


		/// <summary>
		/// Samples a 16x16 grid starting at pixel (0,0) in steps of size/16; a 1024-wide texture is
		/// sampled at x 0, 64, ... 960. Any alpha other than exactly 1.0 counts, and pixels between
		/// samples are not checked. An exception, for example from an unreadable texture, is logged
		/// and reported as not transparent.
		/// </summary>
		public bool IsTextureTransparent(Texture2D inputTexture)
		{
			int w = inputTexture.width;
			int h = inputTexture.height;
			int steps = 16;
			try
			{
				for (int y = 0; y < steps; ++y)
				{
					int yStep = (y * h) / steps;
					for (int x = 0; x < steps; ++x)
					{
						int xStep = (x * w) / steps;
						if (inputTexture.GetPixel(xStep, yStep).a != 1.0f)
						{
							return true;
						}
					}
				}
			}
			catch(System.Exception e)
			{
				Debug.Log("IsTextureTransparent " + e.Message);
			}
			return false;
		}

		/// <summary>
		/// One filter parsed from the texture name: its name and its numbers in order.
		/// </summary>
		private class proceduralFilter
		{
			public string name;
			public List<float> parameters = new List<float>();
		}

		/**
		 * Convert a bump map (height in the green channel) into a normal map.
		 */
		public static Texture2D CreateNormalMapFromBumpMap(Texture2D inputTexture, bool readablePixels)
		{
			// baked is fixed to true, so only the top level is computed and written as level 0;
			// Apply(true, ...) then generates the other mips. readablePixels false also makes the
			// result non-readable.
			bool baked = true;
			Texture2D mipmap = new Texture2D(inputTexture.width, inputTexture.height, TextureFormat.ARGB32, true);

			for (int i_m = 0; i_m < inputTexture.mipmapCount; i_m++)
			{
				Color[] originalPixels = inputTexture.GetPixels(i_m);
				Color[] outputPixels = inputTexture.GetPixels(i_m);
				// Mip size by halving per level; only level 0 is used because the loop breaks
				// after it.
				int w = Mathf.FloorToInt(inputTexture.width * Mathf.Pow(2f, -i_m));
				int h = Mathf.FloorToInt(inputTexture.height * Mathf.Pow(2f, -i_m));

				for (int i = 0; i < h; i++)
				{
					for (int j = 0; j < w; j++)
					{
						int i_0 = j + (i * w);
						Color c = new Color();
						// Central differences of the green height channel: the horizontal slope
						// goes in r and the vertical slope in g, weighting direct neighbours 0.5
						// and diagonals 0.25. b is the z that makes a unit vector, and all three
						// are mapped from -1..1 to 0..1. For example, flat height gives 0.5, 0.5,
						// 1.0 before the gamma step.
						c.r = 0.5f * (originalPixels[accessIndex(j - 1, i, w, h)].g - originalPixels[accessIndex(j + 1, i, w, h)].g)
							+ 0.25f * ((originalPixels[accessIndex(j - 1, i - 1, w, h)].g - originalPixels[accessIndex(j + 1, i - 1, w, h)].g)
							+ (originalPixels[accessIndex(j - 1, i + 1, w, h)].g - originalPixels[accessIndex(j + 1, i + 1, w, h)].g));
						c.g = 0.5f * (originalPixels[accessIndex(j, i - 1, w, h)].g - originalPixels[accessIndex(j, i + 1, w, h)].g)
							+ 0.25f * ((originalPixels[accessIndex(j - 1, i - 1, w, h)].g - originalPixels[accessIndex(j - 1, i + 1, w, h)].g)
							+ (originalPixels[accessIndex(j + 1, i - 1, w, h)].g - originalPixels[accessIndex(j + 1, i + 1, w, h)].g));
						c.b = Mathf.Sqrt(1.0f - c.r * c.r - c.g * c.g);
						c.a = 1.0f;
						c.r = c.r * 0.5f + 0.5f;
						c.g = c.g * 0.5f + 0.5f;
						c.b = c.b * 0.5f + 0.5f;
						if (projectUsesLinearSpace)
						{
							// color space is linear
							c = c.gamma;
						}

						outputPixels[i_0] = c;
					}
				}

				if (baked)
				{
					mipmap.SetPixels(outputPixels);
					break;
				}
				mipmap.SetPixels(outputPixels, i_m);
			}

			if (baked)
			{
				mipmap.Apply(true, !readablePixels);
			}
			else
			{
				mipmap.Apply(false, !readablePixels);
			}
			return mipmap;
		}
	}
}
