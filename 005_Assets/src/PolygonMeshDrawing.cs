/*
 * Draws a closed polygon on the map as an outline with an optional fill, either into a pixel
 * buffer or as a Unity mesh on a tileset. Points may hold Vector2 or OnlineMapsVector2d items, and
 * each property setter asks the map to redraw. OnTileSetChanged builds the outline strip with
 * GenerateMeshData, welds the seam where the strip closes, then triangulates one edge of the strip
 * as the fill, reusing the outline's vertices. The static buffers are shared by every instance and
 * overwritten on each rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PolygonMeshDrawing : DrawingElement
{
	/// <summary>
	/// Filled by GenerateMeshData on each rebuild; contents are valid only until the next instance
	/// rebuilds.
	/// </summary>
	private static List<Vector3> vertices;

	private static List<Vector3> normals;

	private static List<int> triangles;

	private static List<Vector2> uv;

	/// <summary>
	/// Flat x,y pairs of the kept fill outline, grown by doubling; fillPointIndices maps each pair
	/// back to its index in vertices, and fillPointCount counts floats, not points.
	/// </summary>
	private static float[] fillPointBuffer;

	private static List<int> fillPointIndices;

	private static int fillPointCount;

	private static List<int> fillTriangles;

	private IEnumerable points;

	/// <summary>
	/// Alpha zero means OnTileSetChanged builds no fill triangles by default.
	/// </summary>
	private Color fillColor = new Color(1f, 1f, 1f, 0f);

	private Color outlineColor = Color.black;

	private float lineWidth = 1f;

	public PolygonMeshDrawing()
	{
		points = new List<Vector2>();
	}

	public PolygonMeshDrawing(IEnumerable points) : this()
	{
		if (points == null)
		{
			throw new Exception("Points can not be null.");
		}
		this.points = points;
	}

	public PolygonMeshDrawing(IEnumerable points, Color outlineColor) : this(points)
	{
		this.outlineColor = outlineColor;
	}

	public PolygonMeshDrawing(IEnumerable points, Color outlineColor, float lineWidth) : this(points, outlineColor)
	{
		this.lineWidth = lineWidth;
	}

	public PolygonMeshDrawing(IEnumerable points, Color outlineColor, float lineWidth, Color fillColor) : this(points, outlineColor, lineWidth)
	{
		this.fillColor = fillColor;
	}

	public Color OutlineColor
	{
		get
		{
			return outlineColor;
		}
		set
		{
			outlineColor = value;
			if (Map != null)
			{
				Map.MapInstance.Redraw();
			}
		}
	}

	public Color FillColor
	{
		get
		{
			return fillColor;
		}
		set
		{
			fillColor = value;
			if (Map != null)
			{
				Map.MapInstance.Redraw();
			}
		}
	}

	public float LineWidth
	{
		get
		{
			return lineWidth;
		}
		set
		{
			lineWidth = value;
			if (Map != null)
			{
				Map.MapInstance.Redraw();
			}
		}
	}

	public IEnumerable Points
	{
		get
		{
			return points;
		}
		set
		{
			if (value == null)
			{
				throw new Exception("Points can not be null.");
			}
			points = value;
			if (Map != null)
			{
				Map.MapInstance.Redraw();
			}
		}
	}

	protected override bool HasSecondMaterial
	{
		get
		{
			// default(Color) is (0,0,0,0), so the initial white transparent fill differs from it
			// and this returns true.
			return fillColor != default(Color);
		}
	}

	protected override string DefaultName
	{
		get
		{
			return "Poly";
		}
	}

	public override OnlineMapsVector2d DefaultPosition
	{
		get
		{
			OnlineMapsVector2d sum = OnlineMapsVector2d.zero;
			int count = 0;
			foreach (object item in Points)
			{
				// Any item that is neither Vector2 nor OnlineMapsVector2d throws
				// InvalidCastException here.
				OnlineMapsVector2d point = item is Vector2 ? new OnlineMapsVector2d(((Vector2)item).x, ((Vector2)item).y) : (OnlineMapsVector2d)item;
				sum = OnlineMapsVector2d.Include(sum, point);
				count++;
			}
			// An empty point set returns zero instead of reducing by a zero count.
			if (count == 0)
			{
				return OnlineMapsVector2d.zero;
			}
			return OnlineMapsVector2d.Reduce(sum, count);
		}
	}

	public override bool HitTest(Vector2 positionLngLat, int zoom)
	{
		if (Points == null)
		{
			return false;
		}
		return MapGeometry.IsPointInPolygonEnumerable(Points, positionLngLat.x, positionLngLat.y);
	}

	public override bool IsInteractive()
	{
		return points != null;
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		// With points null, IsInteractive returns false and OnTileSetChanged returns early.
		points = null;
	}

	public override void DrawPixels(Color32[] buffer, Vector2 bufferPosition, int bufferWidth, int bufferHeight, float zoom, bool invertY = false)
	{
		if (!Enabled)
		{
			return;
		}
		if (VisibleRange != null && !VisibleRange.InRange(Map.MapInstance.floatZoom))
		{
			return;
		}
		// Fill is drawn first so the outline pixels land on top of it.
		FillPolygonPixels(buffer, bufferPosition, bufferWidth, bufferHeight, zoom, Points, FillColor, invertY);
		DrawPolylinePixels(buffer, bufferPosition, bufferWidth, bufferHeight, zoom, Points, OutlineColor, LineWidth, true, invertY);
	}

	public override void OnTileSetChanged(OnlineMapsTileSetControl control, int index)
	{
		if (Points == null)
		{
			return;
		}
		base.OnTileSetChanged(control, index);
		if (!Enabled)
		{
			IsVisible = false;
			return;
		}
		if (VisibleRange != null && !VisibleRange.InRange(control.map.floatZoom))
		{
			IsVisible = false;
			return;
		}
		CreateRenderer(control, OutlineColor, FillColor, null, null);
		// The result is read as groups of four vertices per segment: indices 0 and 1 on one side
		// of the line, 3 and 2 on the other.
		GenerateMeshData(Points, control, ref vertices, ref normals, ref triangles, ref uv, LineWidth, true, false);
		ElementMesh.Clear();
		// Fewer than four vertices means no segment, so the mesh stays cleared and IsVisible is
		// not set.
		if (vertices.Count < 4)
		{
			return;
		}
		IsVisible = true;

		// Midpoints of the strip's first and last ends; when they coincide in x and z the polygon
		// is closed and both ends overlap.
		Vector3 start = (vertices[0] + vertices[3]) / 2f;
		Vector3 end = (vertices[vertices.Count - 3] + vertices[vertices.Count - 2]) / 2f;
		if ((start.x - end.x) * (start.x - end.x) + (start.z - end.z) * (start.z - end.z) < float.Epsilon)
		{
			Vector3 first0 = vertices[0];
			Vector3 first1 = vertices[1];
			Vector3 first2 = vertices[2];
			Vector3 first3 = vertices[3];
			Vector3 last1 = vertices[vertices.Count - 1];
			Vector3 last2 = vertices[vertices.Count - 2];
			Vector3 last3 = vertices[vertices.Count - 3];
			Vector3 last4 = vertices[vertices.Count - 4];
			Vector3 leftJoint = Vector3.zero;
			Vector3 rightJoint = Vector3.zero;
			// Each side's first edge is intersected with the same side's last edge, so the corner
			// vertices meet at one joint; only a result of 1 is used, and any other result falls
			// back to the midpoints below.
			int leftResult = MapGeometry.LineIntersectRaw(first0.x, first0.z, first1.x, first1.z, last4.x, last4.z, last3.x, last3.z, out leftJoint.x, out leftJoint.z);
			int rightResult = MapGeometry.LineIntersectRaw(first3.x, first3.z, first2.x, first2.z, last1.x, last1.z, last2.x, last2.z, out rightJoint.x, out rightJoint.z);
			if (leftResult == 1 && rightResult == 1)
			{
				// The joints are found in x and z only, so height is sampled again; otherwise y
				// stays zero.
				if (IsElevationActive)
				{
					leftJoint.y = ElevationManager.GetElevationValue(leftJoint.x, leftJoint.z, ElevationScale, ViewLeft, ViewTop, ViewRight, ViewBottom);
					rightJoint.y = ElevationManager.GetElevationValue(rightJoint.x, rightJoint.z, ElevationScale, ViewLeft, ViewTop, ViewRight, ViewBottom);
				}
				vertices[vertices.Count - 3] = leftJoint;
				vertices[0] = leftJoint;
				vertices[vertices.Count - 2] = rightJoint;
				vertices[3] = rightJoint;
			}
			else
			{
				Vector3 leftMiddle = (vertices[0] + vertices[vertices.Count - 3]) / 2f;
				vertices[vertices.Count - 3] = leftMiddle;
				vertices[0] = leftMiddle;
				Vector3 rightMiddle = (vertices[3] + vertices[vertices.Count - 2]) / 2f;
				vertices[vertices.Count - 2] = rightMiddle;
				vertices[3] = rightMiddle;
			}
		}

		if (fillTriangles == null)
		{
			fillTriangles = new List<int>(128);
		}
		else
		{
			fillTriangles.Clear();
		}

		if (!ClipToBounds && FillColor.a > 0f && vertices.Count > 0)
		{
			float leftLength = 0f;
			float rightLength = 0f;
			// Sums each side's length along the strip, using vertex 0 and vertex 3 of successive
			// quads.
			for (int segment = 0; segment < vertices.Count / 4 - 1; segment++)
			{
				leftLength += (vertices[segment * 4] - vertices[(segment + 1) * 4]).magnitude;
				rightLength += (vertices[segment * 4 + 3] - vertices[(segment + 1) * 4 + 3]).magnitude;
			}
			bool rightIsShorter = rightLength < leftLength;
			// The fill follows the shorter side: offsets 3 and 2 on the right side, 0 and 1 on the
			// left.
			int firstOffset = rightIsShorter ? 3 : 0;
			int secondOffset = rightIsShorter ? 2 : 1;
			Vector2 lastPoint = Vector2.zero;

			if (fillPointIndices == null)
			{
				fillPointIndices = new List<int>(128);
			}
			else
			{
				fillPointIndices.Clear();
			}
			if (fillPointBuffer == null)
			{
				fillPointBuffer = new float[128];
			}
			fillPointCount = 0;
			int capacity = fillPointBuffer.Length;
			// Squared half line width; a strip point closer than this to the last kept point is
			// skipped. For example, LineWidth 4 gives a threshold of 4.
			float minDistance = LineWidth / 2f;
			minDistance *= minDistance;

			int quad = 0;
			int vertexIndex = 0;
			while (quad < vertices.Count / 4)
			{
				Vector3 vertex = vertices[vertexIndex + firstOffset];
				Vector2 point = new Vector2(vertex.x, vertex.z);
				if (quad == 0 || (lastPoint - point).sqrMagnitude > minDistance)
				{
					fillPointIndices.Add(vertexIndex + firstOffset);
					fillPointBuffer[fillPointCount++] = point.x;
					fillPointBuffer[fillPointCount++] = point.y;
					// Pairs are written two at a time into an even capacity, so equality is
					// reached exactly and the buffer doubles before the next write, for example
					// 128 to 256 after 64 points.
					if (capacity == fillPointCount)
					{
						capacity *= 2;
						Array.Resize(ref fillPointBuffer, capacity);
					}
					lastPoint = point;
				}

				vertex = vertices[vertexIndex + secondOffset];
				point = new Vector2(vertex.x, vertex.z);
				if ((lastPoint - point).sqrMagnitude > minDistance)
				{
					fillPointIndices.Add(vertexIndex + secondOffset);
					fillPointBuffer[fillPointCount++] = point.x;
					fillPointBuffer[fillPointCount++] = point.y;
					if (capacity == fillPointCount)
					{
						capacity *= 2;
						Array.Resize(ref fillPointBuffer, capacity);
					}
					lastPoint = point;
				}

				quad++;
				vertexIndex += 4;
			}

			// The first quad always adds a point, so the buffer is never empty here. If the last
			// kept point repeats the first, it is dropped so the ring is not closed twice.
			if (Math.Abs(fillPointBuffer[0] - fillPointBuffer[fillPointCount - 2]) < float.Epsilon && Math.Abs(fillPointBuffer[1] - fillPointBuffer[fillPointCount - 1]) < float.Epsilon)
			{
				fillPointCount -= 2;
			}

			MapGeometry.TriangulateFlat(fillPointBuffer, fillPointCount / 2, fillTriangles);

			if (fillTriangles.Count > 2)
			{
				// Maps triangulation indices, which count kept points, back to vertex indices so
				// the fill shares the outline's vertices.
				for (int j = 0; j < fillTriangles.Count; j++)
				{
					fillTriangles[j] = fillPointIndices[fillTriangles[j]];
				}
				Vector3 side1 = vertices[fillTriangles[1]] - vertices[fillTriangles[0]];
				Vector3 side2 = vertices[fillTriangles[2]] - vertices[fillTriangles[0]];
				// Only the first triangle is checked. Reversing the whole list reverses every
				// index triple, which flips the winding of all triangles.
				if (Vector3.Cross(side1, side2).y < 0f)
				{
					fillTriangles.Reverse();
				}
			}
			else
			{
				fillTriangles.Clear();
			}
		}

		// Submesh 0 holds the outline and submesh 1 the fill; when there are no fill triangles,
		// submesh 1 stays empty after the earlier Clear.
		ElementMesh.subMeshCount = 2;
		ElementMesh.SetVertices(vertices);
		ElementMesh.SetNormals(normals);
		ElementMesh.SetUVs(0, uv);
		ElementMesh.SetTriangles(triangles.ToArray(), 0);
		if (fillTriangles.Count > 0)
		{
			ElementMesh.SetTriangles(fillTriangles.ToArray(), 1);
		}
		ApplyRenderQueue(control, index);
	}
}
