/*
 * Draws map markers into the pending tile buffer by blending each marker's color array pixel by
 * pixel. DrawVisibleMarkers works out the geographic bounds of the buffer from its origin tile and
 * pixel offset, keeps markers visible at the buffer zoom, then filters them or sorts them by depth
 * and passes each to DrawMarkerDirect. DrawMarkerLayerColors culls one marker against such bounds,
 * converts its coordinates to buffer pixels and blends its rows. When the view spans the whole
 * world, it draws extra copies one world width to either side. The marker's locked flag guards it
 * during drawing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class MarkerLabelLayer : NearestMarkerSelector
{
	private void DrawMarkerLayerColors(OnlineMapsMarker marker, OnlineMapsVector2i originTile, int zoom, OnlineMapsVector2i pixelOffset, double tlx, double tly, double brx, double bry)
	{
		marker.GetPosition(out var mx, out var my);
		// Tiles per axis at this zoom; for zoom 3 this is 8, so the world is 2048 pixels wide.
		long max = 1 << zoom;
		bool isEntireWorld = Map.buffer.PendingView.Width == max * 256;
		// True when the buffer is exactly two tiles (512 pixels) narrower than the world width.
		bool isBiggerThanBuffer = Map.buffer.PendingView.Width + 512L == max * 256;
		if (!isEntireWorld && !isBiggerThanBuffer)
		{
			// The longitude test also tries the position shifted by plus and minus 360 so markers
			// across the antimeridian are not culled.
			if (!(mx > tlx && mx < brx || mx + 360.0 > tlx && mx + 360.0 < brx || mx - 360.0 > tlx && mx - 360.0 < brx) || !(my < tly && my > bry))
			{
				return;
			}
		}
		// Waits at most 20 short sleeps for another holder to release the marker, then takes the
		// flag anyway.
		for (int attempts = 20; marker.locked && attempts > 0; attempts--)
		{
			MapGeometry.SleepThread(1);
		}
		marker.locked = true;
		Map.projection.CoordinatesToTile(mx, my, zoom, out var px, out var py);
		px -= originTile.x;
		py -= originTile.y;
		float zoomFactor = Map.buffer.PendingView.ZoomScale;
		if (isEntireWorld)
		{
			Map.projection.CoordinatesToTile(Map.buffer.PendingView.Longitude, Map.buffer.PendingView.Latitude, zoom, out var centerX, out var _);
			// Moves from the center tile to the left edge tile, so markers left of the visible
			// edge are moved one world to the right.
			centerX -= Map.buffer.PendingView.Width / 256 / 2;
			if (px < centerX)
			{
				px += max;
			}
		}
		else if (px < 0.0)
		{
			px += max;
		}
		else if (px > max)
		{
			px -= max;
		}
		px *= 256.0;
		py *= 256.0;
		// Tile units become pixels, minus the buffer offset, divided by zoom scale; for px 2.5,
		// offset 128 and scale 1 this gives 512.
		int x = (int)((px - pixelOffset.x) / zoomFactor);
		int y = (int)((py - pixelOffset.y) / zoomFactor);
		OnlineMapsVector2i position = marker.GetPosition(x, y);
		Color32[] colors = marker.colors;
		if (colors == null || colors.Length == 0)
		{
			// Clears the flag before the early return so the marker is not left locked.
			marker.locked = false;
			return;
		}
		int width = marker.width;
		int height = marker.height;
		MapTileRenderer renderer = Map.buffer;
		for (int i = 0; i < marker.height; i++)
		{
			if (position.y + i < 0 || position.y + i >= Map.height)
			{
				continue;
			}
			// Row i reads from the end of the array, so colors are stored bottom row first.
			int rowStart = (height - i - 1) * width;
			for (int j = 0; j < marker.width; j++)
			{
				if (position.x + j < 0 || position.x + j >= Map.buffer.PendingView.Width)
				{
					continue;
				}
				try
				{
					renderer.BlendPixel(colors[rowStart + j], position, i, j);
				}
				catch
				{
				}
			}
		}
		if (isEntireWorld)
		{
			// Shifts one buffer width left for the wrapped copy; the later step adds two widths,
			// which puts the next copy one width right of the original.
			position.x -= (int)(renderer.PendingView.Width / zoomFactor);
			for (int k = 0; k < marker.height; k++)
			{
				if (position.y + k < 0 || position.y + k >= Map.height)
				{
					continue;
				}
				int rowStart = (height - k - 1) * width;
				for (int l = 0; l < marker.width; l++)
				{
					if (position.x + l < 0 || position.x + l >= Map.buffer.PendingView.Width)
					{
						continue;
					}
					try
					{
						renderer.BlendPixel(colors[rowStart + l], position, k, l);
					}
					catch
					{
					}
				}
			}
			position.x += (int)(renderer.PendingView.Width * 2 / zoomFactor);
			for (int m = 0; m < marker.height; m++)
			{
				if (position.y + m < 0 || position.y + m >= Map.height)
				{
					continue;
				}
				int rowStart = (height - m - 1) * width;
				for (int n = 0; n < marker.width; n++)
				{
					if (position.x + n < 0 || position.x + n >= Map.buffer.PendingView.Width)
					{
						continue;
					}
					try
					{
						renderer.BlendPixel(colors[rowStart + n], position, m, n);
					}
					catch
					{
					}
				}
			}
		}
		marker.locked = false;
	}
	private void DrawVisibleMarkers()
	{
		DrawContext context = new DrawContext();
		if (mapControl.markerManager == null)
		{
			return;
		}
		// Pixels per tile, used to turn pixel offsets into fractional tile positions.
		float scale = 256f;
		OnlineMapsVector2i originTile = Map.buffer.OriginTile;
		OnlineMapsVector2i pixelOffset = Map.buffer.PixelOffset;
		context.bufferZoom = Map.buffer.PendingView.ZoomLevel;
		Map.projection.TileToCoordinates(originTile.x + pixelOffset.x / scale, originTile.y + pixelOffset.y / scale, context.bufferZoom, out var tlx, out var tly);
		Map.projection.TileToCoordinates(originTile.x + (pixelOffset.x + Map.buffer.PendingView.Width) / scale, originTile.y + (pixelOffset.y + Map.height) / scale, context.bufferZoom, out var brx, out var bry);
		// The right edge wrapped past the antimeridian, so adding 360 keeps brx greater than tlx.
		if (brx < tlx)
		{
			brx += 360.0;
		}
		IEnumerable<OnlineMapsMarker> enumerable = mapControl.markerManager.Where(context.IsVisibleAtZoom);
		if (MarkerFilter != null)
		{
			enumerable = MarkerFilter(enumerable);
		}
		else
		{
			IEnumerable<OnlineMapsMarker> unsorted = enumerable;
			Func<OnlineMapsMarker, OnlineMapsMarkerBase> keySelector;
			// Builds the key selector delegate once and reuses the cached copy on later calls.
			if ((keySelector = MarkerSortHelper.CachedKeySelector) == null)
			{
				keySelector = (MarkerSortHelper.CachedKeySelector = MarkerSortHelper.SharedInstance.ToMarkerBase);
			}
			enumerable = unsorted.OrderByDescending(keySelector, new MarkerDepthComparer());
		}
		foreach (OnlineMapsMarker item in enumerable)
		{
			DrawMarkerDirect(item, originTile, context.bufferZoom, pixelOffset, tlx, tly, brx, bry);
		}
	}
}
