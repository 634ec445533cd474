/*
 * Queues tiles from any thread and completes them later, rebuilds the visible tile grid from the
 * pending view, and disposes tiles whose map type is no longer active. EnqueuePendingTile2 and
 * FinishPendingTiles share the pending list and lock on it. RebuildControlTiles and
 * ReleaseStaleTiles2 lock MapTile.SyncRoot while walking the tile manager's tiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MapTileRenderer
{
	public void EnqueuePendingTile2 (MapTile tile)
	{
		if (pendingTiles == null)
		{
			pendingTiles = new List<MapTile>();
		}
		lock (pendingTiles)
		{
			pendingTiles.Add(tile);
		}
	}

	private void FinishPendingTiles ()
	{
		if (pendingTiles == null || pendingTiles.Count == 0)
		{
			return;
		}
		lock (pendingTiles)
		{
			foreach (MapTile tile in pendingTiles)
			{
				if (abortRequested)
				{
					return;
				}
				// Each tile that is not disposed waits up to 20 one-step sleeps for a full 256 by
				// 256 pixel buffer, then raises completion even if the buffer is still short.
				if (tile.State != LoadState2.disposed)
				{
					MapTile2 rasterTile = tile as MapTile2;
					for (int attempts = 20; rasterTile.Pixels.Length < 65536 && attempts > 0; attempts--)
					{
						MapGeometry.SleepThread(1);
					}
					rasterTile.RaiseCompleted();
				}
			}
			if (pendingTiles.Count > 0)
			{
				pendingTiles.Clear();
			}
		}
	}

	private void RebuildControlTiles ()
	{
		// One extra tile on each side covers partial tiles; a width of 800 gives 800/256+2 = 5
		// columns.
		int countX = PendingView.Width / 256 + 2;
		int countY = PendingView.Height / 256 + 2;
		double tileX, tileY;
		Map.projection.CoordinatesToTile(PendingView.Longitude, PendingView.Latitude, PendingView.ZoomLevel, out tileX, out tileY);
		// Centres the grid on the view: tileX 10.7 and 5 columns give origin x 10-2 = 8.
		OnlineMapsVector2i origin = new OnlineMapsVector2i((int)tileX - countX / 2, (int)tileY - countY / 2);
		// Tiles per axis at this zoom, so zoom 3 gives 8.
		int maxTiles = 1 << PendingView.ZoomLevel;
		// Only y is clamped into the map; x is left unclamped here.
		if (origin.y < 0)
		{
			origin.y = 0;
		}
		else if (origin.y >= maxTiles - countY)
		{
			origin.y = maxTiles - countY;
		}
		if (Map.control.resultIsTexture)
		{
			if (OutputPixels == null || OutputPixels.Length != PendingView.Width * PendingView.Height)
			{
				OutputPixels = new Color32[PendingView.Width * PendingView.Height];
			}
			if (CanvasPixels == null || Width != countX * 256 || Height != countY * 256)
			{
				Width = countX * 256;
				Height = countY * 256;
				CanvasPixels = new Color32[Height * Width];
			}
		}
		OriginTile = origin;
		List<MapTile> tiles = new List<MapTile>();
		lock (MapTile.SyncRoot)
		{
			// Visibility of every tile is reset before the visible set is collected.
			for (int i = 0; i < Map.tileManager.GetAllTiles().Count; i++)
			{
				Map.tileManager.GetAllTiles()[i].IsVisible = false;
			}
			ForEachWrappedTile(PendingView.ZoomLevel, countX, origin, countY, maxTiles, tiles);
			if (Map.countParentLevels > 0)
			{
				List<MapTile> parentTiles = tiles;
				// Each parent level is resolved from the previous result, down to no lower than
				// zoom 1; zoom 5 with two parent levels visits zooms 4 and 3.
				for (int zoom = PendingView.ZoomLevel - 1; zoom >= Mathf.Max(PendingView.ZoomLevel - Map.countParentLevels, 1); zoom--)
				{
					parentTiles = ResolveTiles2(parentTiles, zoom);
				}
			}
			if (Map.control.resultIsTexture)
			{
				for (int i = 0; i < tiles.Count; i++)
				{
					GetTileRect(tiles[i], null);
				}
			}
		}
		IsDirty = true;
	}

	public void ReleaseStaleTiles2 ()
	{
		try
		{
			lock (MapTile.SyncRoot)
			{
				foreach (MapTile tile in Map.tileManager.GetAllTiles())
				{
					MapTile2 rasterTile = tile as MapTile2;
					if (rasterTile != null && rasterTile.Map == Map && (object)Map.activeType != (object)rasterTile.MapType)
					{
						tile.MarkDisposed();
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
		}
	}
}
