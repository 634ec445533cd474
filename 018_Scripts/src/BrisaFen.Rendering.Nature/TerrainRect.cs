/*
 * An axis-aligned rectangle stored as float origin and size, with min and max edges derived from
 * them. It converts to a Rect, or to a flat Bounds in the XZ plane, and can be clamped to the
 * terrain size.
 */
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
	public struct TerrainRect
	{
		public float X;
		public float Y;
		public float Width;
		public float Height;


		public float XMin { get => X; set => X = value; }
		public float YMin { get => Y; set => Y = value; }
		/// <summary>
		/// Setting XMax or YMax changes the size and keeps the origin fixed.
		/// </summary>
		public float XMax { get => X+Width; set => Width = value - X; }
		public float YMax { get => Y+Height; set => Height = value - Y; }

		public static explicit operator Rect(TerrainRect detailmapRect) => new Rect(detailmapRect.X, detailmapRect.Y, detailmapRect.Width, detailmapRect.Height);
		/// <summary>
		/// Y maps to world Z. The box is centred on the rectangle and has zero height.
		/// </summary>
		public static explicit operator Bounds(TerrainRect detailmapRect) => new Bounds( new Vector3(detailmapRect.X + detailmapRect.Width*0.5f, 0, detailmapRect.Y + detailmapRect.Height*0.5f), new Vector3(detailmapRect.Width, 0, detailmapRect.Height) );

		public TerrainRect(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// The far edges are clamped before the origin moves, so they stay where they were.
		/// Example: X = -5, Width = 20 on a 100-wide terrain gives X = 0 and Width = 15.
		/// </summary>
		public void Clamp(TerrainData terrainData)
		{
			float xMax = Mathf.Clamp(XMax, 0, terrainData.Size.x);
			float yMax = Mathf.Clamp(YMax, 0, terrainData.Size.z);
			X = Mathf.Clamp(X, 0, terrainData.Size.x);
			Y = Mathf.Clamp(Y, 0, terrainData.Size.z);
			XMax = xMax;
			YMax = yMax;
		}

		/// <summary>
		/// Half-open: points on the XMax or YMax edge fall outside.
		/// </summary>
		public bool Contains( float x, float y )
		{
			return x >= X && y >= Y && x < XMax && y < YMax;
		}

		public bool Contains( in Vector2 point )
		{
			return Contains( point.x, point.y );
		}

		public bool Overlaps( in TerrainRect other )
		{
			return ((Rect)this).Overlaps((Rect)other);
		}

		public override string ToString() => string.Format("({0:N1},{1:N1} : {2:N1}x{3:N1})", X, Y, Width, Height);
	}
}
