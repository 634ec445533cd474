/*
 * Turns a polygon outline, with optional holes, into a flat array of triangle vertex indices. The
 * Vector2 overload maps each point onto a flat plane at height 1 and passes the result to the
 * Vector3 overload. That overload hands the holes to AddHolesMinThreePoints, returns fixed indices
 * for three or four points, and otherwise links the points into a ring for EarClipTriangulateFast.
 * RepositionNode keeps an area-sorted vertex array in order after one vertex's area is recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class PolygonTriangulator
{
	private static int RepositionNode(PolygonTriangulator.PolygonVertex[] nodes, PolygonTriangulator.PolygonVertex node, int start, int end)
	{
		float oldArea = node.Area;
		node.ComputeArea();
		float newArea = node.Area;
		int index = node.Index;
		int position = index;
		// When the area shrinks, vertices toward start move up one slot until a smaller area is
		// found, and the node fills the gap.
		if (newArea < oldArea)
		{
			index--;
			while (index >= start)
			{
				PolygonTriangulator.PolygonVertex other = nodes[index];
				if (other.Area < newArea)
				{
					nodes[position] = node;
					break;
				}
				nodes[position] = other;
				other.Index = position;
				position = index;
				index--;
			}
			// If the walk reaches start without finding a smaller area, the node goes into the
			// first slot.
			if (position == start)
			{
				nodes[position] = node;
			}
		}
		else
		{
			index++;
			while (index < end)
			{
				PolygonTriangulator.PolygonVertex other = nodes[index];
				if (other.Area > newArea)
				{
					nodes[position] = node;
					break;
				}
				nodes[position] = other;
				other.Index = position;
				position = index;
				index++;
			}
			// If the walk runs off the end, the node takes the last slot it vacated.
			if (index == end)
			{
				nodes[position] = node;
			}
		}
		node.Index = position;
		return position;
	}

	public static int[] Triangulate(List<Vector2> outline, List<List<Vector3>> holes = null, bool clockwise = true)
	{
		if (outline == null)
		{
			return null;
		}
		if (outline.Count < 3)
		{
			return null;
		}
		return Triangulate(outline.Select(delegate(Vector2 point)
		{
			Vector2 vector = point;
			return new Vector3(vector.x, 1f, vector.y);
		}).ToList<Vector3>(), holes, clockwise);
	}

	public static int[] Triangulate(List<Vector3> outline, List<List<Vector3>> holes = null, bool clockwise = true)
	{
		if (outline == null)
		{
			return null;
		}
		if (outline.Count < 3)
		{
			return null;
		}
		AddHolesMinThreePoints(outline, holes);
		// The count is read after the hole call, so it matches the outline as that call leaves it.
		int count = outline.Count;
		if (count == 3)
		{
			return new int[]
			{
				0,
				1,
				2
			};
		}
		if (count == 4)
		{
			// Splits the quad along the diagonal from 0 to 2, giving triangles (0,1,2) and
			// (0,2,3).
			return new int[]
			{
				0,
				1,
				2,
				0,
				2,
				3
			};
		}
		PolygonTriangulator.PolygonVertex[] vertices = new PolygonTriangulator.PolygonVertex[count];
		PolygonTriangulator.PolygonVertex previous = null;
		for (int i = 0; i < count; i++)
		{
			PolygonTriangulator.PolygonVertex vertex = new PolygonTriangulator.PolygonVertex(i, outline[i]);
			vertex.ConnectNext(previous);
			vertices[i] = vertex;
			previous = vertex;
		}
		// Connects the last vertex back to the first, so the loop's chain becomes a closed ring.
		vertices[0].ConnectNext(previous);
		return EarClipTriangulateFast(vertices, clockwise);
	}
}
