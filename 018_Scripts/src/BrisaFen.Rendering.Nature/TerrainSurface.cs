/*
 * Samples terrain height and surface normals from the heightmap. Integer lookups clamp to the grid
 * edge and scale by the terrain's vertical size. The interpolated versions take normalized 0–1
 * coordinates, map them onto the grid and blend the nearby samples.
 */
using System;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
	class TerrainSurface
	{
		readonly TerrainData _terrain;

		public TerrainSurface( TerrainData terrain )
		{
			_terrain = terrain ?? throw new ArgumentNullException(nameof(terrain));
		}

		/// <summary>
		/// Out-of-range indices repeat the edge sample. Heights are indexed [y, x] and scaled by
		/// Size.y.
		/// </summary>
		internal float GetHeight( int x, int y )
		{
			x = Mathf.Clamp(x, 0, _terrain.HeightmapResolution-1);
			y = Mathf.Clamp(y, 0, _terrain.HeightmapResolution-1);

			return _terrain.Heights[y,x] * _terrain.Size.y;
		}

		/// <summary>
		/// Splits each grid cell along its diagonal and interpolates linearly over the triangle
		/// that holds the point. Example: fracX 0.5 and fracY 0.2 use corners (0,0), (1,0) and
		/// (1,1), giving a + (b-a)*0.5 + (c-b)*0.2.
		/// </summary>
		internal float GetInterpolatedHeight( float x, float y )
		{
			float pX = x * (_terrain.HeightmapResolution-1);
			float pY = y * (_terrain.HeightmapResolution-1);

			int idxX = (int)pX;
			int idxY = (int)pY;

			float fracX = pX-idxX;
			float fracY = pY-idxY;

			if( fracX > fracY )
			{
				float a = GetHeight(idxX, idxY);
				float b = GetHeight(idxX+1, idxY);
				float c = GetHeight(idxX+1, idxY+1);
				return a + (b-a)*fracX + (c-b)*fracY;
			}
			else
			{
				float a = GetHeight(idxX, idxY);
				float b = GetHeight(idxX, idxY+1);
				float c = GetHeight(idxX+1, idxY+1);
				return a + (c-b)*fracX + (b-a)*fracY;
			}

		}

		
		/// <summary>
		/// A 3x3 Sobel filter: dx weights the right column +1, +2, +1 against the left column, and
		/// dz weights the row at y+1 against the row at y-1. Slopes are divided by texel size, and
		/// the upward component is a constant 8. Edge neighbours clamp.
		/// </summary>
		internal Vector3 GetNormal( int x, int y )
		{
			float a00 = GetHeight(x-1, y-1);
			float a01 = GetHeight(x+1, y-1);
			float a10 = GetHeight(x-1,y  );
			float a11 = GetHeight(x-1,y+1);
			float a20 = GetHeight(x+1,y  );
			float a21 = GetHeight(x+1,y+1);
			float a12 = GetHeight(x  ,y-1);
			float a02 = GetHeight(x  ,y+1);


			float dx = a00*-1 + a10*-2 + a11*-1 + a01*1 + a20*2 + a21*1;
			float dz = a00*-1 + a12*-2 + a01*-1 + a11*1 + a02*2 + a21*1;

			dx /= _terrain.HeightmapTexelSize.x;
			dz /= _terrain.HeightmapTexelSize.z;
			return new Vector3(-dx, 8, -dz).normalized;
		}

		/// <summary>
		/// Blends the four grid normals around the point bilinearly, then renormalizes, because a
		/// blend of unit vectors can be shorter than one.
		/// </summary>
		internal Vector3 GetInterpolatedNormal( float normalizedX, float normalizedY )
		{
			float x = normalizedX * (_terrain.HeightmapResolution-1);
			float y = normalizedY * (_terrain.HeightmapResolution-1);

			int tl_x = (int)x;
			int tl_y = (int)y;

			Vector3 tl = GetNormal(tl_x, tl_y);
			Vector3 tr = GetNormal(tl_x+1, tl_y);
			Vector3 bl = GetNormal(tl_x, tl_y+1);
			Vector3 br = GetNormal(tl_x+1, tl_y+1);

			float fx = x-tl_x;
			float fy = y-tl_y;
			return Vector3.Lerp(Vector3.Lerp(tl, tr, fx), Vector3.Lerp(bl, br, fx), fy).normalized;
		}
	}
}
