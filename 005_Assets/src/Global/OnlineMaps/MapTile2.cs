/*
 * A map tile that builds its download URLs from map settings, decodes the downloaded image bytes
 * and can overlay a separately downloaded label image by alpha blending. When the control renders
 * into a single texture, ApplyResponse goes through Refresh and DecodeAndComplete to store the
 * pixels in colors, then queues the tile into the map buffer. Otherwise it builds a per-tile
 * texture and assigns it to MainTexture. Label bytes may arrive before or after the base image, so
 * they wait in labelsBytes until State is loaded. Pixels prefers BlendedPixels, then colors, then
 * the shared EmptyPixels.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public partial class MapTile2 : MapTile
{
	public static Color32[] EmptyPixels;
	public static Texture2D PlaceholderTexture;

	public bool ShowLabels;
	public string Language;
	public MapProvider.MapType MapType;
	public Action<MapTile2> LoadCompleted;
	public Texture2D TileTexture;
	public DownloadRequest Response;

	/// <summary>
	/// Base image pixels; assigning through Pixels, SetImagePixels or AssignImagePixels sets
	/// IsAttached to true for a non-null array and to false for null.
	/// </summary>
	private Color32[] colors;
	private MapProvider2 trafficProvider;
	private string _trafficURL;
	/// <summary>
	/// Label image bytes held until the base image is loaded; ApplyLabelTexture clears them once it
	/// has decoded them.
	/// </summary>
	private byte[] labelsBytes;
	/// <summary>
	/// Decoded label pixels; BlendLabels clears them only when a blend succeeds.
	/// </summary>
	private Color32[] overviewColors;
	public Color32[] BlendedPixels;

	/// <summary>
	/// Takes a snapshot of the map's traffic provider, active type, labels flag and language at
	/// construction.
	/// </summary>
	public MapTile2(int x, int y, int zoom, OnlineMaps map, bool registerWithManager = true) : base(x, y, zoom, map, registerWithManager)
	{
		trafficProvider = map.trafficProvider;
		MapType = map.activeType;
		ShowLabels = map.labels;
		Language = map.language;
	}

	public override string SourceName
	{
		get
		{
			// The URL is built once and cached in CachedUrl. Custom types replace each {word}
			// token through ResolveToken.
			if (string.IsNullOrEmpty(CachedUrl))
			{
				if (MapType.IsCustom)
					CachedUrl = Regex.Replace(Map.customProviderURL, "{\\w+}", ResolveToken);
				else CachedUrl = MapType.ExpandBraceWordTokens(this);
			}

			return CachedUrl;
		}
	}

	public MapProvider2 TrafficProvider
	{
		get
		{
			return trafficProvider;
		}
		set
		{
			trafficProvider = value;
			// Clearing the cache makes the next TrafficUrl read rebuild the URL for the new
			// provider.
			_trafficURL = null;
		}
	}

	public string TrafficUrl
	{
		get
		{
			if (string.IsNullOrEmpty(_trafficURL))
			{
				// Custom traffic URLs resolve tokens through ResolveTrafficToken, for example
				// "{zoom}" becomes the tile zoom.
				if (TrafficProvider.IsCustom)
					_trafficURL = Regex.Replace(Map.customTrafficProviderURL, "{\\w+}", ResolveTrafficToken);
				else _trafficURL = TrafficProvider.ExpandBraceWordTokens(this);
			}

			return _trafficURL;
		}
		set
		{
			_trafficURL = value;
		}
	}

	public Color32[] Pixels
	{
		get
		{
			if (BlendedPixels != null) return BlendedPixels;
			if (colors != null) return colors;
			return EmptyPixels;
		}
		set
		{
			colors = value;
			IsAttached = colors != null;
		}
	}

	public void SetCachedUrl(string value)
	{
		// SetCachedUrl, ResetCachedUrl and AssignCachedUrl all write the traffic URL cache, not
		// CachedUrl; a null or empty value forces a rebuild on the next TrafficUrl read.
		_trafficURL = value;
	}

	public void ResetCachedUrl(string value)
	{
		_trafficURL = value;
	}

	public void AssignCachedUrl(string value)
	{
		_trafficURL = value;
	}

	public Color32[] GetDisplayPixels()
	{
		if (BlendedPixels != null) return BlendedPixels;
		if (colors != null) return colors;
		return EmptyPixels;
	}

	public Color32[] GetFallbackPixels()
	{
		if (BlendedPixels != null) return BlendedPixels;
		if (colors != null) return colors;
		return EmptyPixels;
	}

	public void SetImagePixels(Color32[] value)
	{
		colors = value;
		IsAttached = colors != null;
	}

	public void AssignImagePixels(Color32[] value)
	{
		colors = value;
		IsAttached = colors != null;
	}

	public MapProvider2 GetTrafficProvider()
	{
		return trafficProvider;
	}

	public void SetTrafficProvider(MapProvider2 value)
	{
		trafficProvider = value;
		_trafficURL = null;
	}

	/// <summary>
	///     Called when the texture is loaded
	/// </summary>
	public void DecodeAndComplete()
	{
		if (State == LoadState2.error) return;

		Texture2D tex = new Texture2D(256, 256);
		// LoadImage resizes the texture to the image's own size, so 256x256 is only the starting
		// size.
		if (Map.useSoftwareJPEGDecoder)
		{
			DecodeImage(tex, ResponseData);
		}
		else
		{
			tex.LoadImage(ResponseData);
			tex.wrapMode = TextureWrapMode.Clamp;
		}

		// ValidateTileSize may set the error state, and pixels are then not stored. The texture is
		// temporary either way because GetPixels32 copies its pixels out.
		ValidateTileSize(tex);
		if (State != LoadState2.error)
		{
			StorePixelsLoaded(tex);
			// Label bytes that arrived before the base image are applied here.
			if (labelsBytes != null) ApplyLabelTexture();
		}
		MapGeometry.SafeDestroy(tex);
	}

	public static void DecodeImage(Texture2D texture, byte[] bytes)
	{
		// A first byte of 255 routes the bytes to ImageDecoder.Decode. Other bytes go to
		// LoadImage, and an empty array throws here.
		if (bytes[0] == 255)
		{
			Color32[] pixels = ImageDecoder.Decode(bytes);
			texture.SetPixels32(pixels);
			texture.Apply();
			return;
		}

		texture.LoadImage(bytes);
	}

	public override void Refresh()
	{
		base.Refresh();

		if (Request == null)
		{
			// With no request, only the state is logged and nothing is decoded.
			Debug.Log(State + "  " + this);
			return;
		}

		// ResponseData is set only for the duration of the decode and cleared afterwards.
		ResponseData = Request.ResponseData;
		DecodeAndComplete();
		ResponseData = null;
	}

	protected override void ApplyResponse(DownloadRequest request)
	{
		// A tile without a map ignores the response.
		if (Map == null) return;

		if (Map.control.resultIsTexture)
		{
			// Texture control
			Refresh();
			if (State != LoadState2.error) Map.buffer.EnqueueTile(this);
		}
		else
		{
			var tileSetControl = Map.control as OnlineMapsTileSetControl;
			// The name is zoom, x and y joined by "x", e.g. zoom 12, x 2048, y 1361 gives
			// "12x2048x1361".
			Texture2D tex = new Texture2D(256, 256, TextureFormat.RGB24, Map.control.mipmapForTiles)
				{name = Zoom + "x" + X + "x" + Y, wrapMode = TextureWrapMode.Clamp};

			if (Map.useSoftwareJPEGDecoder)
			{
				DecodeImage(tex, request.ResponseData);
			}
			else
			{
				request.LoadTextureFromPayload(tex);
			}

			ValidateTileSize(tex);
			if (State != LoadState2.error && State != LoadState2.disposed)
			{
				MainTexture = tex;
				if (tileSetControl != null && tileSetControl.compressTextures) MainTexture.Compress(true);
				State = LoadState2.loaded;
			}
		}

		// TileLoaded fires only for tiles that are neither in error nor disposed, but
		// CheckAllLoaded and Redraw run in every case.
		if (State != LoadState2.error && State != LoadState2.disposed)
			if (TileLoaded != null)
				TileLoaded(this);

		CheckAllLoaded();
		Map.Redraw();
	}

	/// <summary>
	///     Check on error
	/// </summary>
	/// <param name="texture">Tile texture</param>
	public void ValidateTileSize(Texture2D texture)
	{
		if (texture == null) return;

		// The size check runs only for texture-result controls with a custom type; a 512x512 tile
		// logs an error and sets the error state.
		if (Map.control.resultIsTexture && MapType.IsCustom)
		{
			if (texture.width != 256 || texture.height != 256)
			{
				Debug.LogError(string.Format("Size tiles {0}x{1}. Expected to 256x256. Please check the URL.", texture.width,
					texture.height));
				State = LoadState2.error;
			}
		}
	}

	public void StorePixelsLoaded(Texture2D texture)
	{
		colors = texture.GetPixels32();
		State = LoadState2.loaded;
		IsAttached = true;
	}

	public void StorePixelsLoading(Texture2D texture)
	{
		colors = texture.GetPixels32();
		State = LoadState2.loading;
		// Unlike StorePixelsLoaded, this keeps the tile loading and detached.
		IsAttached = false;
	}

	public bool OfferBytesWhenLoaded(byte[] bytes)
	{
		// Returns true when the labels were applied at once, false when they wait for
		// DecodeAndComplete.
		labelsBytes = bytes;
		if (State == LoadState2.loaded)
		{
			ApplyLabelTexture();
			return true;
		}

		return false;
	}

	public bool FetchFromCache()
	{
		// Same as OfferBytesWhenLoaded but reads the bytes from Response, which must be set.
		labelsBytes = Response.ResponseData;
		if (State == LoadState2.loaded)
		{
			ApplyLabelTexture();
			return true;
		}

		return false;
	}

	public bool FetchBytesIfNone()
	{
		labelsBytes = Response.GetResponseBytes();
		if (State == LoadState2.loaded)
		{
			ApplyLabelTexture();
			return true;
		}

		return false;
	}

	private void ApplyLabelTexture()
	{
		Texture2D tex = new Texture2D(256, 256);
		tex.LoadImage(labelsBytes);
		labelsBytes = null;
		overviewColors = tex.GetPixels32();
		if (Map.control.resultIsTexture)
		{
			// With renderInThread the blend is posted to the main-thread queue; the texture can
			// still be destroyed now because overviewColors already holds its pixels.
			if (Map.renderInThread) MainThreadDispatcher.PostQueued(BlendLabels);
			else BlendLabels();
			MapGeometry.SafeDestroy(tex);
			return;
		}

		// In the tile-set path, the base pixels come from MainTexture, the blend is written into
		// the label texture, and that texture becomes MainTexture.
		colors = MainTexture.GetPixels32();
		BlendLabels();
		if (BlendedPixels == null)
		{
			MapGeometry.SafeDestroy(tex);
			return;
		}
		tex.SetPixels32(BlendedPixels);
		tex.Apply();
		MainTexture = tex;
		BlendedPixels = null;
	}

	private void BlendLabels()
	{
		try
		{
			if (State == LoadState2.error || State == LoadState2.disposed) return;
			// Sizes must match, so a 512x512 label over a 256x256 base is skipped.
			if (overviewColors == null || colors == null || overviewColors.Length != colors.Length) return;

			Color32[] fillColors = new Color32[colors.Length];
			for (int i = 0; i < colors.Length; i++)
			{
				Color32 c = overviewColors[i];
				// A label alpha of 128 gives q of about 0.5, so the result lies about halfway to
				// the label color with alpha forced to 255. An alpha of 0 keeps the base pixel.
				float q = c.a / 255f;
				if (q > 0)
				{
					fillColors[i] = Color32.Lerp(colors[i], c, q);
					fillColors[i].a = 255;
				}
				else fillColors[i] = colors[i];
			}

			BlendedPixels = fillColors;
			overviewColors = null;
		}
		catch
		{
			// Exceptions are swallowed and BlendedPixels is left unchanged.
			return;
		}
	}

	/// <summary>
	///     Replace parameters in url
	/// </summary>
	/// <param name="match">Token match</param>
	/// <returns>Parameter from url</returns>
	private string ResolveTrafficToken(Match match)
	{
		// "{Zoom}" becomes "zoom".
		var token = match.Value.ToLower().Trim('{', '}');

		// SecondaryTokenResolver gets the first chance, and any non-null answer wins.
		if (SecondaryTokenResolver != null)
		{
			var p = SecondaryTokenResolver(this, token);
			if (p != null) return p;
		}

		if (token == "zoom") return Zoom.ToString();
		if (token == "x") return X.ToString();
		if (token == "y") return Y.ToString();
		if (token == "quad") return MapGeometry.TileQuadKey(X, Y, Zoom);
		// An unknown token is returned without its braces.
		return token;
	}

	public void RaiseLoaded()
	{
		// RaiseLoaded, NotifyListeners, RaiseCompleted and RaiseChanged all invoke the same
		// callback.
		if (LoadCompleted != null) LoadCompleted(this);
	}

	public void NotifyListeners()
	{
		if (LoadCompleted != null) LoadCompleted(this);
	}

	public void RaiseCompleted()
	{
		if (LoadCompleted != null) LoadCompleted(this);
	}

	public void RaiseChanged()
	{
		if (LoadCompleted != null) LoadCompleted(this);
	}

	/// <summary>
	///     Dispose
	/// </summary>
	public override void Unload()
	{
		// After the base unload, TileTexture is destroyed and every reference is cleared,
		// including LoadCompleted, so no callback fires afterwards. ReleaseResources and
		// ResetState perform the same steps.
		base.Unload();
		if (TileTexture != null)
		{
			MapGeometry.SafeDestroy(TileTexture);
			TileTexture = null;
		}
		MapType = null;
		trafficProvider = null;
		colors = null;
		BlendedPixels = null;
		labelsBytes = null;
		overviewColors = null;
		LoadCompleted = null;
	}

	public virtual void ReleaseResources()
	{
		base.Unload();
		if (TileTexture != null)
		{
			MapGeometry.SafeDestroy(TileTexture);
			TileTexture = null;
		}
		MapType = null;
		trafficProvider = null;
		colors = null;
		BlendedPixels = null;
		labelsBytes = null;
		overviewColors = null;
		LoadCompleted = null;
	}

	public virtual void ResetState()
	{
		base.Unload();
		if (TileTexture != null)
		{
			MapGeometry.SafeDestroy(TileTexture);
			TileTexture = null;
		}
		MapType = null;
		trafficProvider = null;
		colors = null;
		BlendedPixels = null;
		labelsBytes = null;
		overviewColors = null;
		LoadCompleted = null;
	}
}
