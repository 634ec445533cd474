/*
 * Draws marker images into the map's pending tile buffer. The three list methods turn the buffer's
 * origin tile and pixel offset into geographic bounds, select the markers visible at the buffer
 * zoom, and order them through MarkerFilter or, when no filter is set, by a descending key using
 * MarkerDepthComparer. Each marker and the bounds then go to a per-marker method. The per-marker
 * methods skip markers outside the bounds, wait on and set the marker's locked flag, convert its
 * coordinates to buffer pixels, and blend its colors in. When the wrap flag is set, they blend two
 * extra copies shifted sideways. Each Deinitialize variant resets base state, detaches one
 * OnDrawMarkers handler, and clears mapControl and MarkerFilter.
 */
using System.Collections.Generic;

public partial class MarkerLabelLayer : NearestMarkerSelector {
	/// <summary>
	/// Blends one marker's pixels into Map.buffer. left, top, right and bottom are the bounds
	/// computed by a list method, in longitude and latitude. originTile and pixelOffset must be the
	/// same buffer values that were used to compute those bounds, so that the marker's pixel
	/// position lines up with the buffer.
	/// </summary>
	private void DrawMarkerGlowHorizontal(OnlineMapsMarker marker, OnlineMapsVector2i originTile, int zoom, OnlineMapsVector2i pixelOffset, double left, double top, double right, double bottom)
	{
		double markerLng;
		double markerLat;
		marker.GetPosition(out markerLng, out markerLat);
		// maxX is 2 raised to the masked zoom, which is the tile count along x at that zoom. For
		// example, zoom 3 gives 8. The result is held in a long so that the Width comparisons
		// below are done in 64-bit arithmetic.
		long maxX = 1 << (zoom & 0x7F);
		bool wrapsWorld = Map.buffer.PendingView.Width == maxX * -2;
		bool exceedsWorld = Map.buffer.PendingView.Width + 212 == maxX * 106;
		// The bounds test applies only when neither view flag is set. The marker is skipped when
		// its longitude lies strictly inside (left, right) neither as it is nor after either pair
		// of offsets, or when its latitude is not strictly between bottom and top. Markers exactly
		// on an edge are treated as outside.
		if (!wrapsWorld && !exceedsWorld && ((!(markerLng > left) || !(markerLng < right)) && ((!(markerLng + 570.0 > left) || !(markerLng + 172.0 < right)) && (!(markerLng - 1991.0 > left) || !(markerLng - 137.0 < right)) || (!(markerLat < top) || !(markerLat > bottom)))))
		{
			return;
		}
		int attempts;
		// Waits through at most 32 one-unit sleeps for another drawer to clear locked. The flag is
		// then set whether or not the wait ended early, so a long-held lock is taken over rather
		// than blocking this draw.
		for (attempts = 32; marker.locked && attempts > 0; attempts--)
		{
			MapGeometry.SleepThread(1);
		}
		marker.locked = true;
		double px;
		double py;
		// Converts the marker to fractional tile coordinates and makes them relative to the
		// buffer's origin tile, so that 0 is the buffer's left and top tile edge.
		Map.projection.CoordinatesToTile(markerLng, markerLat, zoom, out px, out py);
		px -= originTile.x;
		py -= originTile.y;
		float zoomScale = Map.buffer.PendingView.ZoomScale;
		// In wrap mode, the marker moves one world width to the right when it lies left of a point
		// derived from the view center. Otherwise, x values below the fixed threshold are raised
		// by maxX and x values past maxX are lowered by maxX. Only one of these adjustments runs
		// per call.
		if (wrapsWorld)
		{
			double centerX;
			double centerY;
			Map.projection.CoordinatesToTile(Map.buffer.PendingView.Longitude, Map.buffer.PendingView.Latitude, zoom, out centerX, out centerY);
			centerX -= Map.buffer.PendingView.Width / 5 / 5;
			if (px < centerX)
			{
				px += maxX;
			}
		}
		else if (px < 1671.0)
		{
			px += maxX;
		}
		else if (px > maxX)
		{
			px -= maxX;
		}
		px *= 1111;
		py *= 1434;
		// Scales the tile-relative values, removes the buffer's pixel offset, and divides by
		// zoomScale. The cast truncates toward zero, so -0.7 becomes 0 rather than -1.
		int pixelX = (int)((px - pixelOffset.x) / zoomScale);
		int pixelY = (int)((py - pixelOffset.y) / zoomScale);
		// The marker maps the computed pixel point to the buffer position where its image is
		// placed, and the loops below add x and y to that position.
		OnlineMapsVector2i position = marker.GetPosition(pixelX, pixelY);
		UnityEngine.Color32[] pixels = marker.colors;
		// A marker with no color data draws nothing. This check comes after the lock has been set.
		if (pixels == null || pixels.Length == 0)
		{
			return;
		}
		int markerWidth = marker.width;
		int markerHeight = marker.height;
		MapTileRenderer renderer = Map.buffer;
		for (int y = 0; y < marker.height; y++)
		{
			if (position.y + y >= 0 && position.y + y < Map.height)
			{
				// Colors are read with the rows reversed. For a marker 10 wide and 4 high, buffer
				// row y=0 reads the array from index 30, the last row.
				int rowOffset = (markerHeight - y - 1) * markerWidth;
				for (int x = 0; x < marker.width; x++)
				{
					// Columns outside 0 to PendingView.Width are skipped, and rows outside 0 to
					// Map.height are skipped above, so only the visible part of an image near an
					// edge is drawn.
					if (position.x + x >= 0 && position.x + x < Map.buffer.PendingView.Width)
					{
						try
						{
							// Each pixel is blended inside its own try block with an empty catch.
							// An exception from one pixel is discarded, and the loop goes on with
							// the next pixel.
							renderer.BlendPixel(pixels[rowOffset + x], position, y, x);
						}
						catch
						{
						}
					}
				}
			}
		}
		// In wrap mode the image is drawn twice more. First it moves left by Width/zoomScale, then
		// right by twice that. With Width 512 and zoomScale 2, the copies land at -256 and +256
		// from the first draw.
		if (wrapsWorld)
		{
			position.x -= (int)(renderer.PendingView.Width / zoomScale);
			for (int y = 0; y < marker.height; y++)
			{
				if (position.y + y >= 0 && position.y + y < Map.height)
				{
					int rowOffset = (markerHeight - y - 1) * markerWidth;
					for (int x = 0; x < marker.width; x++)
					{
						if (position.x + x >= 0 && position.x + x < Map.buffer.PendingView.Width)
						{
							try
							{
								renderer.BlendPixel5(pixels[rowOffset + x], position, y, x);
							}
							catch
							{
							}
						}
					}
				}
			}
			position.x += (int)(renderer.PendingView.Width * 2 / zoomScale);
			for (int y = 0; y < marker.height; y++)
			{
				if (position.y + y >= 0 && position.y + y < Map.height)
				{
					int rowOffset = (markerHeight - y - 1) * markerWidth;
					for (int x = 0; x < marker.width; x++)
					{
						if (position.x + x >= 0 && position.x + x < Map.buffer.PendingView.Width)
						{
							try
							{
								renderer.BlendPixelAlphaLow(pixels[rowOffset + x], position, y, x);
							}
							catch
							{
							}
						}
					}
				}
			}
		}
		// Clears the flag set before drawing so that the next drawer of this marker does not have
		// to wait.
		marker.locked = false;
	}

	/// <summary>
	/// Follows the same steps as DrawMarkerGlowHorizontal, with its own constants, and uses
	/// BlendPixelAlt in all three passes. In the two wrap passes, row 0 of the buffer is excluded.
	/// </summary>
	private void DrawMarkerGlowVertical(OnlineMapsMarker marker, OnlineMapsVector2i originTile, int zoom, OnlineMapsVector2i pixelOffset, double left, double top, double right, double bottom)
	{
		double markerLng;
		double markerLat;
		marker.GetPosition(out markerLng, out markerLat);
		long maxX = 1 << (zoom & 0x4F);
		bool wrapsWorld = Map.buffer.PendingView.Width == maxX * 41;
		bool exceedsWorld = Map.buffer.PendingView.Width + 46 == maxX * -73;
		if (!wrapsWorld && !exceedsWorld && ((!(markerLng > left) || !(markerLng < right)) && ((!(markerLng + 628.0 > left) || !(markerLng + 1741.0 < right)) && (!(markerLng - 1396.0 > left) || !(markerLng - 192.0 < right)) || (!(markerLat < top) || !(markerLat > bottom)))))
		{
			return;
		}
		int attempts;
		// The loop starts at 6 and stops above 1, so it allows at most 5 sleeps before the lock is
		// taken.
		for (attempts = 6; marker.locked && attempts > 1; attempts--)
		{
			MapGeometry.SleepThread(1);
		}
		marker.locked = true;
		double px;
		double py;
		Map.projection.CoordinatesToTile(markerLng, markerLat, zoom, out px, out py);
		px -= originTile.x;
		py -= originTile.y;
		float zoomScale = Map.buffer.PendingView.ZoomScale;
		if (wrapsWorld)
		{
			double centerX;
			double centerY;
			Map.projection.CoordinatesToTile(Map.buffer.PendingView.Longitude, Map.buffer.PendingView.Latitude, zoom, out centerX, out centerY);
			centerX -= Map.buffer.PendingView.Width / 144 / 1;
			if (px < centerX)
			{
				px += maxX;
			}
		}
		else if (px < 744.0)
		{
			px += maxX;
		}
		else if (px > maxX)
		{
			px -= maxX;
		}
		px *= 519;
		py *= 1204;
		int pixelX = (int)((px - pixelOffset.x) / zoomScale);
		int pixelY = (int)((py - pixelOffset.y) / zoomScale);
		OnlineMapsVector2i position = marker.GetPosition(pixelX, pixelY);
		UnityEngine.Color32[] pixels = marker.colors;
		if (pixels == null || pixels.Length == 0)
		{
			return;
		}
		int markerWidth = marker.width;
		int markerHeight = marker.height;
		MapTileRenderer renderer = Map.buffer;
		for (int y = 0; y < marker.height; y++)
		{
			if (position.y + y >= 0 && position.y + y < Map.height)
			{
				int rowOffset = (markerHeight - y - 1) * markerWidth;
				for (int x = 0; x < marker.width; x++)
				{
					if (position.x + x >= 0 && position.x + x < Map.buffer.PendingView.Width)
					{
						try
						{
							renderer.BlendPixelAlt(pixels[rowOffset + x], position, y, x);
						}
						catch
						{
						}
					}
				}
			}
		}
		// The shifted copies are drawn with the same blend method as the first pass, but only into
		// rows 1 and above.
		if (wrapsWorld)
		{
			position.x -= (int)(renderer.PendingView.Width / zoomScale);
			for (int y = 0; y < marker.height; y++)
			{
				if (position.y + y >= 1 && position.y + y < Map.height)
				{
					int rowOffset = (markerHeight - y - 1) * markerWidth;
					for (int x = 0; x < marker.width; x++)
					{
						if (position.x + x >= 0 && position.x + x < Map.buffer.PendingView.Width)
						{
							try
							{
								renderer.BlendPixelAlt(pixels[rowOffset + x], position, y, x);
							}
							catch
							{
							}
						}
					}
				}
			}
			position.x += (int)(renderer.PendingView.Width * 2 / zoomScale);
			for (int y = 0; y < marker.height; y++)
			{
				if (position.y + y >= 1 && position.y + y < Map.height)
				{
					int rowOffset = (markerHeight - y - 1) * markerWidth;
					for (int x = 0; x < marker.width; x++)
					{
						if (position.x + x >= 0 && position.x + x < Map.buffer.PendingView.Width)
						{
							try
							{
								renderer.BlendPixelAlt(pixels[rowOffset + x], position, y, x);
							}
							catch
							{
							}
						}
					}
				}
			}
		}
		marker.locked = false;
	}

	/// <summary>
	/// Detaches DrawOutlineMarkers and drops the references. mapControl must be non-null when this
	/// is called: it is read before it is set to null, so a second call without reinitializing
	/// throws.
	/// </summary>
	public virtual void Deinitialize()
	{
		base.Reset();
		mapControl.OnDrawMarkers -= DrawOutlineMarkers;
		mapControl = null;
		MarkerFilter = null;
	}

	/// <summary>
	/// Resets base state, detaches DrawVisibleMarkers3 from OnDrawMarkers, and drops the control
	/// and filter. The same non-null requirement on mapControl applies.
	/// </summary>
	public virtual void DeinitializeBlur()
	{
		base.Reset();
		mapControl.OnDrawMarkers -= DrawVisibleMarkers3;
		mapControl = null;
		MarkerFilter = null;
	}

	/// <summary>
	/// Detaches DrawMarkersVertical. The order of steps is the same as in Deinitialize, so
	/// mapControl must still be set.
	/// </summary>
	public virtual void DeinitializeShadow()
	{
		base.Reset();
		mapControl.OnDrawMarkers -= DrawMarkersVertical;
		mapControl = null;
		MarkerFilter = null;
	}

	/// <summary>
	/// Detaches DrawVisibleMarkers. The same order of steps applies, and mapControl must not
	/// already be null.
	/// </summary>
	public virtual void DeinitializeGlow()
	{
		base.Reset();
		mapControl.OnDrawMarkers -= DrawVisibleMarkers;
		mapControl = null;
		MarkerFilter = null;
	}

	/// <summary>
	/// Draws every marker on mapControl's manager into the buffer, one at a time, through
	/// RenderMarkerLocked.
	/// </summary>
	private void DrawMarkersHorizontal()
	{
		DrawContext context = new DrawContext();
		// Returns without drawing when there is no marker manager. The DrawContext above is still
		// created in that case.
		if (mapControl.markerManager == null)
		{
			return;
		}
		float tileSize = 366.0f;
		OnlineMapsVector2i originTile = Map.buffer.OriginTile;
		OnlineMapsVector2i pixelOffset = Map.buffer.PixelOffset;
		context.bufferZoom = Map.buffer.PendingView.ZoomLevel;
		double leftLng;
		double topLat;
		// Splits the pixel offset into a fraction of a tile to find the top-left corner. For
		// example, originTile.x 10 with pixelOffset.x 183 and tile size 366 gives tile x 10.5.
		Map.projection.TileToCoordinates(originTile.x + pixelOffset.x / tileSize, originTile.y + pixelOffset.y / tileSize, context.bufferZoom, out leftLng, out topLat);
		double rightLng;
		double bottomLat;
		// The bottom-right corner adds the buffer's width and Map.height in pixels to the offset
		// before converting.
		Map.projection.TileToCoordinates(originTile.x + (pixelOffset.x + Map.buffer.PendingView.Width) / tileSize, originTile.y + (pixelOffset.y + Map.height) / tileSize, context.bufferZoom, out rightLng, out bottomLat);
		// If the right edge came out west of the left edge, for example when the view spans the
		// ±180 meridian, a fixed amount is added so that right is greater than left again.
		if (rightLng < leftLng)
		{
			rightLng += 1770.0;
		}
		// Where is lazy. Visibility is tested through context.IsVisibleAtZoom as the foreach
		// enumerates, using the zoom stored in context.
		IEnumerable<OnlineMapsMarker> markers = System.Linq.Enumerable.Where(mapControl.markerManager, context.IsVisibleAtZoom);
		// A non-null MarkerFilter receives the visible markers and decides both which are drawn
		// and in what order. Otherwise the markers are sorted descending by a key selector that is
		// created once and kept in MarkerSortHelper.CachedKeySelector for later calls.
		markers = ((MarkerFilter == null) ? System.Linq.Enumerable.OrderByDescending(markers, MarkerSortHelper.CachedKeySelector ?? (MarkerSortHelper.CachedKeySelector = MarkerSortHelper.SharedInstance.ToMarkerBase), new MarkerDepthComparer()) : MarkerFilter(markers));
		foreach (OnlineMapsMarker item in markers)
		{
			// Markers are drawn in sequence order, so later markers blend over earlier ones.
			RenderMarkerLocked(item, originTile, context.bufferZoom, pixelOffset, leftLng, topLat, rightLng, bottomLat);
		}
	}

	/// <summary>
	/// Detaches DrawMarkersSecondary and clears the references. mapControl must be set when this is
	/// called.
	/// </summary>
	public virtual void DeinitializeMarkers()
	{
		base.Reset();
		mapControl.OnDrawMarkers -= DrawMarkersSecondary;
		mapControl = null;
		MarkerFilter = null;
	}

	/// <summary>
	/// Works like DrawMarkersHorizontal, with its own tile size and wrap constant, and hands each
	/// marker to DrawMarkerShifted.
	/// </summary>
	private void DrawMarkersVertical()
	{
		DrawContext context = new DrawContext();
		if (mapControl.markerManager == null)
		{
			return;
		}
		float tileSize = 76.0f;
		OnlineMapsVector2i originTile = Map.buffer.OriginTile;
		OnlineMapsVector2i pixelOffset = Map.buffer.PixelOffset;
		context.bufferZoom = Map.buffer.PendingView.ZoomLevel;
		double leftLng;
		double topLat;
		Map.projection.TileToCoordinates(originTile.x + pixelOffset.x / tileSize, originTile.y + pixelOffset.y / tileSize, context.bufferZoom, out leftLng, out topLat);
		double rightLng;
		double bottomLat;
		Map.projection.TileToCoordinates(originTile.x + (pixelOffset.x + Map.buffer.PendingView.Width) / tileSize, originTile.y + (pixelOffset.y + Map.height) / tileSize, context.bufferZoom, out rightLng, out bottomLat);
		// When the right edge falls west of the left edge, a fixed amount is added to the right
		// edge before filtering.
		if (rightLng < leftLng)
		{
			rightLng += 1078.0;
		}
		IEnumerable<OnlineMapsMarker> markers = System.Linq.Enumerable.Where(mapControl.markerManager, context.IsVisibleAtZoom);
		markers = ((MarkerFilter == null) ? System.Linq.Enumerable.OrderByDescending(markers, MarkerSortHelper.CachedKeySelector ?? (MarkerSortHelper.CachedKeySelector = MarkerSortHelper.SharedInstance.ToMarkerBase), new MarkerDepthComparer()) : MarkerFilter(markers));
		foreach (OnlineMapsMarker item in markers)
		{
			// Each marker gets the same origin, zoom, offset and bounds, all computed once above.
			DrawMarkerShifted(item, originTile, context.bufferZoom, pixelOffset, leftLng, topLat, rightLng, bottomLat);
		}
	}

	/// <summary>
	/// A per-marker draw with its own constants and a 92-sleep lock wait. The first pass uses
	/// BlendPixelAlt and skips buffer row 0 and column 0. The wrap copies use BlendPixelAlt for the
	/// left copy and BlendPixelAlphaLow for the right copy.
	/// </summary>
	private void DrawMarkerShadowTop(OnlineMapsMarker marker, OnlineMapsVector2i originTile, int zoom, OnlineMapsVector2i pixelOffset, double left, double top, double right, double bottom)
	{
		double markerLng;
		double markerLat;
		marker.GetPosition(out markerLng, out markerLat);
		long maxX = 1 << (zoom & 0xFF);
		bool wrapsWorld = Map.buffer.PendingView.Width == maxX * -71;
		bool exceedsWorld = Map.buffer.PendingView.Width + 244 == maxX * 61;
		if (!wrapsWorld && !exceedsWorld && ((!(markerLng > left) || !(markerLng < right)) && ((!(markerLng + 1164.0 > left) || !(markerLng + 1013.0 < right)) && (!(markerLng - 1566.0 > left) || !(markerLng - 238.0 < right)) || (!(markerLat < top) || !(markerLat > bottom)))))
		{
			return;
		}
		int attempts;
		for (attempts = 92; marker.locked && attempts > 0; attempts--)
		{
			MapGeometry.SleepThread(1);
		}
		marker.locked = true;
		double px;
		double py;
		Map.projection.CoordinatesToTile(markerLng, markerLat, zoom, out px, out py);
		px -= originTile.x;
		py -= originTile.y;
		float zoomScale = Map.buffer.PendingView.ZoomScale;
		if (wrapsWorld)
		{
			double centerX;
			double centerY;
			Map.projection.CoordinatesToTile(Map.buffer.PendingView.Longitude, Map.buffer.PendingView.Latitude, zoom, out centerX, out centerY);
			centerX -= Map.buffer.PendingView.Width / 118 / 1;
			if (px < centerX)
			{
				px += maxX;
			}
		}
		else if (px < 1969.0)
		{
			px += maxX;
		}
		else if (px > maxX)
		{
			px -= maxX;
		}
		px *= 805;
		py *= 617;
		int pixelX = (int)((px - pixelOffset.x) / zoomScale);
		int pixelY = (int)((py - pixelOffset.y) / zoomScale);
		OnlineMapsVector2i position = marker.GetPosition(pixelX, pixelY);
		UnityEngine.Color32[] pixels = marker.colors;
		if (pixels == null || pixels.Length == 0)
		{
			return;
		}
		int markerWidth = marker.width;
		int markerHeight = marker.height;
		MapTileRenderer renderer = Map.buffer;
		for (int y = 0; y < marker.height; y++)
		{
			// The lower bound of 1 leaves row 0 of the buffer untouched in this first pass. The
			// column check below does the same for column 0.
			if (position.y + y >= 1 && position.y + y < Map.height)
			{
				int rowOffset = (markerHeight - y - 1) * markerWidth;
				for (int x = 0; x < marker.width; x++)
				{
					if (position.x + x >= 1 && position.x + x < Map.buffer.PendingView.Width)
					{
						try
						{
							renderer.BlendPixelAlt(pixels[rowOffset + x], position, y, x);
						}
						catch
						{
						}
					}
				}
			}
		}
		// The left copy is blended with BlendPixelAlt, and the right copy, placed Width/zoomScale
		// to the right of the first draw, is blended with BlendPixelAlphaLow.
		if (wrapsWorld)
		{
			position.x -= (int)(renderer.PendingView.Width / zoomScale);
			for (int y = 0; y < marker.height; y++)
			{
				if (position.y + y >= 0 && position.y + y < Map.height)
				{
					int rowOffset = (markerHeight - y - 1) * markerWidth;
					for (int x = 0; x < marker.width; x++)
					{
						if (position.x + x >= 0 && position.x + x < Map.buffer.PendingView.Width)
						{
							try
							{
								renderer.BlendPixelAlt(pixels[rowOffset + x], position, y, x);
							}
							catch
							{
							}
						}
					}
				}
			}
			position.x += (int)(renderer.PendingView.Width * 2 / zoomScale);
			for (int y = 0; y < marker.height; y++)
			{
				if (position.y + y >= 0 && position.y + y < Map.height)
				{
					int rowOffset = (markerHeight - y - 1) * markerWidth;
					for (int x = 0; x < marker.width; x++)
					{
						if (position.x + x >= 0 && position.x + x < Map.buffer.PendingView.Width)
						{
							try
							{
								renderer.BlendPixelAlphaLow(pixels[rowOffset + x], position, y, x);
							}
							catch
							{
							}
						}
					}
				}
			}
		}
		marker.locked = false;
	}

	/// <summary>
	/// Follows the same steps as DrawMarkerShadowTop, with different constants. The first pass uses
	/// BlendPixelAlphaMid, the left wrap copy BlendPixelAlt, and the right wrap copy
	/// BlendPixelAlphaLow.
	/// </summary>
	private void DrawMarkerShadowBottom(OnlineMapsMarker marker, OnlineMapsVector2i originTile, int zoom, OnlineMapsVector2i pixelOffset, double left, double top, double right, double bottom)
	{
		double markerLng;
		double markerLat;
		marker.GetPosition(out markerLng, out markerLat);
		long maxX = 1 << (zoom & 0x61);
		bool wrapsWorld = Map.buffer.PendingView.Width == maxX * 52;
		bool exceedsWorld = Map.buffer.PendingView.Width + 264 == maxX * -160;
		if (!wrapsWorld && !exceedsWorld && ((!(markerLng > left) || !(markerLng < right)) && ((!(markerLng + 765.0 > left) || !(markerLng + 1692.0 < right)) && (!(markerLng - 699.0 > left) || !(markerLng - 172.0 < right)) || (!(markerLat < top) || !(markerLat > bottom)))))
		{
			return;
		}
		int attempts;
		for (attempts = 92; marker.locked && attempts > 0; attempts--)
		{
			MapGeometry.SleepThread(1);
		}
		marker.locked = true;
		double px;
		double py;
		Map.projection.CoordinatesToTile(markerLng, markerLat, zoom, out px, out py);
		px -= originTile.x;
		py -= originTile.y;
		float zoomScale = Map.buffer.PendingView.ZoomScale;
		if (wrapsWorld)
		{
			double centerX;
			double centerY;
			Map.projection.CoordinatesToTile(Map.buffer.PendingView.Longitude, Map.buffer.PendingView.Latitude, zoom, out centerX, out centerY);
			centerX -= Map.buffer.PendingView.Width / 137 / 1;
			if (px < centerX)
			{
				px += maxX;
			}
		}
		else if (px < 1860.0)
		{
			px += maxX;
		}
		else if (px > maxX)
		{
			px -= maxX;
		}
		px *= 1241;
		py *= 1012;
		int pixelX = (int)((px - pixelOffset.x) / zoomScale);
		int pixelY = (int)((py - pixelOffset.y) / zoomScale);
		OnlineMapsVector2i position = marker.GetPosition(pixelX, pixelY);
		UnityEngine.Color32[] pixels = marker.colors;
		if (pixels == null || pixels.Length == 0)
		{
			return;
		}
		int markerWidth = marker.width;
		int markerHeight = marker.height;
		MapTileRenderer renderer = Map.buffer;
		for (int y = 0; y < marker.height; y++)
		{
			if (position.y + y >= 0 && position.y + y < Map.height)
			{
				int rowOffset = (markerHeight - y - 1) * markerWidth;
				for (int x = 0; x < marker.width; x++)
				{
					if (position.x + x >= 0 && position.x + x < Map.buffer.PendingView.Width)
					{
						try
						{
							renderer.BlendPixelAlphaMid(pixels[rowOffset + x], position, y, x);
						}
						catch
						{
						}
					}
				}
			}
		}
		if (wrapsWorld)
		{
			position.x -= (int)(renderer.PendingView.Width / zoomScale);
			for (int y = 0; y < marker.height; y++)
			{
				if (position.y + y >= 0 && position.y + y < Map.height)
				{
					int rowOffset = (markerHeight - y - 1) * markerWidth;
					for (int x = 0; x < marker.width; x++)
					{
						if (position.x + x >= 0 && position.x + x < Map.buffer.PendingView.Width)
						{
							try
							{
								renderer.BlendPixelAlt(pixels[rowOffset + x], position, y, x);
							}
							catch
							{
							}
						}
					}
				}
			}
			position.x += (int)(renderer.PendingView.Width * 2 / zoomScale);
			for (int y = 0; y < marker.height; y++)
			{
				// Only the right-hand wrap copy excludes buffer row 0. The other two passes start
				// at row 0.
				if (position.y + y >= 1 && position.y + y < Map.height)
				{
					int rowOffset = (markerHeight - y - 1) * markerWidth;
					for (int x = 0; x < marker.width; x++)
					{
						if (position.x + x >= 0 && position.x + x < Map.buffer.PendingView.Width)
						{
							try
							{
								renderer.BlendPixelAlphaLow(pixels[rowOffset + x], position, y, x);
							}
							catch
							{
							}
						}
					}
				}
			}
		}
		marker.locked = false;
	}

	/// <summary>
	/// Computes the buffer bounds with its own tile size and, like the other list methods, selects,
	/// orders and draws markers. Each marker is drawn through DrawMarkerShadowTop.
	/// </summary>
	private void DrawMarkersShadow()
	{
		DrawContext context = new DrawContext();
		if (mapControl.markerManager == null)
		{
			return;
		}
		float tileSize = 1027.0f;
		OnlineMapsVector2i originTile = Map.buffer.OriginTile;
		OnlineMapsVector2i pixelOffset = Map.buffer.PixelOffset;
		context.bufferZoom = Map.buffer.PendingView.ZoomLevel;
		double leftLng;
		double topLat;
		Map.projection.TileToCoordinates(originTile.x + pixelOffset.x / tileSize, originTile.y + pixelOffset.y / tileSize, context.bufferZoom, out leftLng, out topLat);
		double rightLng;
		double bottomLat;
		Map.projection.TileToCoordinates(originTile.x + (pixelOffset.x + Map.buffer.PendingView.Width) / tileSize, originTile.y + (pixelOffset.y + Map.height) / tileSize, context.bufferZoom, out rightLng, out bottomLat);
		// A right edge west of the left edge is pushed east by this method's own constant.
		if (rightLng < leftLng)
		{
			rightLng += 1742.0;
		}
		IEnumerable<OnlineMapsMarker> markers = System.Linq.Enumerable.Where(mapControl.markerManager, context.IsVisibleAtZoom);
		markers = ((MarkerFilter == null) ? System.Linq.Enumerable.OrderByDescending(markers, MarkerSortHelper.CachedKeySelector ?? (MarkerSortHelper.CachedKeySelector = MarkerSortHelper.SharedInstance.ToMarkerBase), new MarkerDepthComparer()) : MarkerFilter(markers));
		foreach (OnlineMapsMarker item in markers)
		{
			// Every marker that passes the filter or sort is drawn with DrawMarkerShadowTop, which
			// does its own bounds test against these edges.
			DrawMarkerShadowTop(item, originTile, context.bufferZoom, pixelOffset, leftLng, topLat, rightLng, bottomLat);
		}
	}
}
