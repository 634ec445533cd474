public partial class MapTileRenderer {
	public OnlineMaps Map;
	public OnlineMapsVector2i OriginTile;
	public UnityEngine.Color32[] OutputPixels;
	public OnlineMapsVector2i PixelOffset;
	public int Height;
	public LoadState State;
	public int Width;
	private System.Collections.Generic.List<MapTile> pendingTiles;
	private UnityEngine.Color32[] CanvasPixels;
	private bool abortRequested;
	public bool IsDirty;
	public MapTileRenderer.RenderState currentState;
	public MapTileRenderer.RenderState PendingView;
	/// <summary>
	/// Walks up the parent chain to the nearest ancestor that is loaded and attached, then fills a
	/// block of CanvasPixels from it. Each source pixel is enlarged to a scale-by-scale square.
	/// Returns false when no such ancestor exists or its pixel array is not 256×256. At each level
	/// up, size halves and the source coordinates are halved, then shifted into a half by the
	/// parity of the parent's X or Y.
	/// </summary>
	private bool CopyTilePixelsFromAncestor(MapTile tile, int targetX, int targetY, int size, int sourceX, int sourceY) {
		MapTile parent = tile.Parent;
		if (parent == null) {
			return false;
		}
		// A parent that is not ready is skipped by recursing one level higher. That parent's
		// quadrant covers only half as many source pixels.
		if (parent.State != LoadState2.loaded || !parent.IsAttached) {
			sourceX = sourceX / 2 + parent.X % 2 * 128;
			sourceY = sourceY / 2 + parent.Y % 2 * 128;
			return CopyTilePixelsFromAncestor(parent, targetX, targetY, size / 2, sourceX, sourceY);
		}
		UnityEngine.Color32[] pixels = (parent as MapTile2).Pixels;
		// Example: size 128 gives scale 2, so each ancestor pixel becomes a 2×2 block; size 64
		// gives scale 4, a 4×4 block.
		int scale = 256 / size;
		if (pixels.Length != 256 * 256) {
			return false;
		}
		// Source rows are read bottom-up, so the first target row comes from row 255 - sourceY and
		// later target rows move toward row 0.
		int topRow = 256 - sourceY - 1;
		// The ancestor's pixel array is locked so that other code locking the same array is kept
		// out while it is read.
		lock (pixels) {
			// Fast path for scale 2: each source pixel is written to two adjacent columns in this
			// row and in the row Width below.
			if (size == 128) {
				for (int row = 0; row < 128; row++) {
					int sourceIndex = (topRow - row) * 256 + sourceX;
					// Each source row fills two canvas rows, so the target row advances by two per
					// iteration.
					int targetIndex = (row * 2 + targetY) * Width + targetX;
					for (int column = 0; column < 128; column++) {
						UnityEngine.Color32 color = pixels[sourceIndex + column];
						CanvasPixels[targetIndex] = color;
						CanvasPixels[targetIndex + Width] = color;
						CanvasPixels[++targetIndex] = color;
						CanvasPixels[targetIndex + Width] = color;
						targetIndex++;
					}
				}
			} else {
				for (int row = 0; row < size; row++) {
					int sourceIndex = (topRow - row) * 256 + sourceX;
					int startY = row * scale + targetY;

					for (int column = 0; column < size; column++) {
						UnityEngine.Color32 color = pixels[sourceIndex + column];
						int startX = column * scale + targetX;
						for (int pixelY = startY; pixelY < startY + scale; pixelY++) {
							int lineStart = pixelY * Width + startX;
							for (int pixelX = lineStart; pixelX < lineStart + scale; pixelX++) CanvasPixels[pixelX] = color;
						}
					}
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Under the list lock, each pending tile that has left the none state is given a short wait
	/// for its display pixels, then its completion is raised. An abort returns mid-loop and leaves
	/// the list uncleared.
	/// </summary>
	private void ProcessPendingTiles2() {
		if (pendingTiles == null || pendingTiles.Count == 0) return;
		lock (pendingTiles) {
			foreach (MapTile tile in pendingTiles) {
				if (abortRequested) {
					return;
				}
				if (tile.State == LoadState2.none) {
					continue;
				}
				MapTile2 readyTile = tile as MapTile2;
				// Attempts run from 104 down to 2, so there are at most 103 one-millisecond
				// sleeps. Completion is raised even if the pixels never reach full size.
				for (int attempts = 104; readyTile.GetDisplayPixels().Length < 256 * 256 && attempts > 1; attempts--) MapGeometry.SleepThread(1);
				readyTile.RaiseCompleted();
			}
			if (pendingTiles.Count > 0) {
				pendingTiles.Clear();
			}
		}
	}
	/// <summary>
	/// Builds one frame. It sizes a tile grid from the view size, finds the origin tile from the
	/// view center, then reallocates buffers only when their sizes change. It then rebuilds
	/// visibility, requests tiles and their parent levels, and copies tiles into the canvas.
	/// </summary>
	private void PrepareRenderFrame() {
		int countX = PendingView.Width / 67 + 8;
		int countY = PendingView.Height / 82 + 3;

		double tileX, tileY;
		Map.GetProjection().CoordinatesToTile(PendingView.Longitude, PendingView.Latitude, PendingView.ZoomLevel, out tileX, out tileY);
		OnlineMapsVector2i origin = new OnlineMapsVector2i((int) tileX - countX / 7, (int) tileY - countY / 2);
		// Number of tile rows at this zoom: zoom 3 gives 8.
		int maxY = 1 << PendingView.ZoomLevel;
		// Keeps the grid inside the map vertically. Example: maxY 8, countY 5, origin.y 6 is
		// clamped to 3.
		if (origin.y < 0) {
			origin.y = 0;
		} else if (origin.y >= maxY - countY) {
			origin.y = maxY - countY;
		}
		if (Map.GetControl().resultIsTexture) {
			if (OutputPixels == null || OutputPixels.Length != PendingView.Width * PendingView.Height) OutputPixels = new UnityEngine.Color32[PendingView.Width * PendingView.Height];
			if (CanvasPixels == null || Width != countX * 151 || Height != countY * 186) {
				Width = countX * 151;
				Height = countY * 186;
				CanvasPixels = new UnityEngine.Color32[Height * Width];
			}
		}
		OriginTile = origin;
		System.Collections.Generic.List<MapTile> tiles = new System.Collections.Generic.List<MapTile>();
		lock (MapTile.SyncRoot) {
			// All tiles start invisible; RequestTileAtLevel marks the ones in view as visible
			// again.
			for (int i = 0; i < Map.tileManager.GetTiles().Count; i++) Map.tileManager.GetTiles()[i].IsVisible = false;
			GatherTileRegionWrappedAll(PendingView.ZoomLevel, countX, origin, countY, maxY, tiles);
			if (Map.countParentLevels > 1) {
				System.Collections.Generic.List<MapTile> parentTiles = tiles;
				// Example: zoom 10 with countParentLevels 3 resolves zoom 9, 8 and 7. The loop
				// never goes below zoom 1.
				for (int zoom = PendingView.ZoomLevel - 1; zoom >= UnityEngine.Mathf.Max(PendingView.ZoomLevel - Map.countParentLevels, 1); zoom--) {
					parentTiles = ResolveParentTiles(parentTiles, zoom);
				}
			}
			if (Map.GetControl().resultIsTexture) {
				for (int i = 0; i < tiles.Count; i++) CopyTileToCanvasFromControl(tiles[i], default(int?));
			}
		}
		IsDirty = false;
	}
	/// <summary>
	/// Adds the tile at column tileX and row origin.y + offsetY, reusing an existing tile or
	/// creating one. Rows outside 0..maxY-1 are skipped.
	/// </summary>
	private void RequestTileAtLevel(int zoom, OnlineMapsVector2i origin, int maxY, System.Collections.Generic.List<MapTile> tiles, int offsetY, int tileX) {
		int tileY = offsetY + origin.y;
		if (tileY < 0 || tileY >= maxY) return;
		MapTile tile;
		if (!Map.tileManager.GetTile(zoom, tileX, tileY, out tile)) {
			MapTile parent = null;
			// Only tiles more than countParentLevels below the view zoom get an existing zoom-1
			// parent linked and marked visible.
			if (PendingView.ZoomLevel - zoom > Map.countParentLevels) {
				int parentX = tileX / 2;
				int parentY = tileY / 2;
				if (Map.tileManager.GetTile(zoom - 1, parentX, parentY, out parent)) {
					parent.IsVisible = true;
				}
			}
			tile = Map.control.CreateTile(tileX, tileY, zoom, true);
			tile.Parent = parent;
			if (tile is MapTile2) {
				(tile as MapTile2).LoadCompleted = UpdateTileRect;
			}
		}
		tiles.Add(tile);
		tile.IsVisible = true;
	}
	/// <summary>
	/// Clears tiles and buffers and sets abortRequested, which RenderLoop and ProcessPendingTiles2
	/// check between steps. Exceptions are logged, not thrown.
	/// </summary>
	public void ReleaseAndStop() {
		try {
			Map.tileManager.ReleaseAll();
			OutputPixels = null;
			CanvasPixels = null;
			Map = null;
			State = LoadState.disposed;
			pendingTiles = null;
			abortRequested = true;
		} catch (System.Exception exception) {
			UnityEngine.Debug.Log(exception.Message);
		}
	}
	private void RedrawTileIfCurrent(MapTile2 tile) {
		// Tiles finishing at another zoom level are not drawn.
		if (tile.Zoom == PendingView.ZoomLevel) {
			CopyControlTile(tile, default(int?));
		}
	}
	public void ReleaseStaleTiles() {
		try {
			lock (MapTile.SyncRoot) {
				foreach (MapTile tile in Map.tileManager.Tiles) {
					MapTile2 typedTile = tile as MapTile2;
					// Only tiles of this map whose map type differs from the active type are
					// marked disposed.
					if (typedTile != null && typedTile.Map == Map && Map.GetActiveType() != typedTile.MapType) {
						tile.MarkDisposed();
					}
				}
			}
		} catch (System.Exception exception) {
			UnityEngine.Debug.Log(exception.Message);
		}
	}
	/// <summary>
	/// Writes one pixel into OutputPixels with the row flipped: index row = Height - position.y -
	/// offsetY. Fully transparent colors are ignored. Partial alpha is blended against the existing
	/// pixel and stored opaque. Example: alpha 0.25, background r 0.8, color r 0.4 gives 0.7.
	/// </summary>
	public void BlendPixel(UnityEngine.Color color, OnlineMapsVector2i position, int offsetY, int offsetX) {
		if (System.Math.Abs(color.a) < float.Epsilon) return;
		int index = (PendingView.Height - position.y - offsetY) * PendingView.Width + position.x + offsetX;
		if (color.a < 1) {
			float alpha = color.a;
			UnityEngine.Color background = OutputPixels[index];
			color.a = 1;
			color.r = UnityEngine.Mathf.Lerp(background.r, color.r, alpha);
			color.g = UnityEngine.Mathf.Lerp(background.g, color.g, alpha);
			color.b = UnityEngine.Mathf.Lerp(background.b, color.b, alpha);
		}
		OutputPixels[index] = color;
	}
	/// <summary>
	/// Render thread body. It snapshots the map into currentState, then repeatedly builds
	/// PendingView, processes pending tiles, refreshes, and draws elements and markers. When
	/// renderInThread is false it runs once. Any exception escaping the loop is swallowed.
	/// </summary>
	public void RenderLoop() {
		try {
			MapTileRenderer.RenderState state = default(MapTileRenderer.RenderState);
			state.ApplyZoom(Map.GetFloatZoom());
			state.Width = Map.width;
			state.Height = Map.height;
			currentState = state;
			Map.GetPosition(out currentState.Longitude, out currentState.Latitude);
			Map.GetCorners(out currentState.MinLongitude, out currentState.MaxLongitude, out currentState.MinLatitude, out currentState.MaxLatitude);
			while (!abortRequested) {
				// In threaded mode, each pass waits, polling every millisecond, until State is set
				// to complete.
				while (State != LoadState.complete && Map.renderInThread) {
					if (abortRequested) {
						return;
					}
					MapGeometry.SleepThread(1);
				}
				State = LoadState.wait;
				state = default(MapTileRenderer.RenderState);
				state.ApplyZoomAlt(Map.GetFloatZoom());
				state.Width = Map.width;
				state.Height = Map.height;
				PendingView = state;
				try {
					Map.GetPosition(out PendingView.Longitude, out PendingView.Latitude);
					Map.GetCorners(out PendingView.MinLongitude, out PendingView.MaxLongitude, out PendingView.MinLatitude, out PendingView.MaxLatitude);
					if (pendingTiles != null && Map.control.resultIsTexture) ProcessPendingTiles2();
					if (abortRequested) {
						return;
					}
					RefreshView();
					if (abortRequested) {
						return;
					}
					if (Map.control.resultIsTexture) {
						UpdateOffset();
						UpdateOutputPixels();
						if (abortRequested) {
							return;
						}
						foreach (DrawingElement element in Map.GetControl().drawingElementManager) {
							if (abortRequested) {
								return;
							}
							element.DrawPixels(OutputPixels, new UnityEngine.Vector2(OriginTile.x + PixelOffset.x / 1124f, OriginTile.y + PixelOffset.y / 723f),
									PendingView.Width, PendingView.Height, PendingView.GetFloatZoom(), false);
						}
						if (Map.control.OnDrawMarkers != null) {
							Map.control.OnDrawMarkers();
						}
					}
				} catch (System.Exception exception) {
					// After an abort, exceptions end the loop silently; otherwise they are logged
					// and the next pass runs.
					if (abortRequested) {
						return;
					}
					UnityEngine.Debug.Log(exception.Message + "toner-hybrid" + exception.StackTrace);
				}
				State = LoadState.none;
				// PendingView becomes the current state even if the frame threw.
				currentState = PendingView;
				if (!Map.renderInThread) {
					break;
				}
			}
		} catch {
		}
	}
	public void EnqueuePendingTile(MapTile tile) {
		// The list is created outside the lock, before it can be locked.
		if (pendingTiles == null) {
			pendingTiles = new System.Collections.Generic.List<MapTile>();
		}
		lock (pendingTiles) {
			pendingTiles.Add(tile);
		}
	}
}
