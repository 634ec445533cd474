/*
 * Holds map geometry records, where each node carries bounds, polygons, level data and a raw
 * payload whose meaning depends on Kind. PathCoordinates rebuilds a fresh point list from that
 * payload on every access.
 */
using System.Collections;
using System.Collections.Generic;

public partial class GeoDataset
{
	public GeometryNode[] Features;
	public double[] Weights;

	public partial class GeometryNode
	{
		public BoundingBox Bounds;
		public string Kind;
		public object Payload;
		public Polygon[] Polygons;
		public int[] Indices;
		public LevelSet Levels;
		public double[] Weights;

		public List<OnlineMapsVector2d> PathCoordinates
		{
			get
			{
				// A null Kind is treated like an encoded polyline, so the payload must be a string
				// or the cast throws.
				if (Kind == "encodedpolyline" || Kind == null)
				{
					return MapGeometry.DecodePolylineVector2d((string)Payload);
				}
				if (Kind == "polyline" || Kind == "geojson")
				{
					IEnumerable coordinates;
					if (Kind == "polyline")
					{
						coordinates = Payload as IEnumerable;
					}
					else
					{
						Dictionary<string, object> geoJson = Payload as Dictionary<string, object>;
						if (geoJson == null)
						{
							return null;
						}
						// The dictionary indexer throws if the "coordinates" key is absent.
						coordinates = geoJson["coordinates"] as IEnumerable;
					}
					if (coordinates == null)
					{
						return null;
					}
					List<OnlineMapsVector2d> points = new List<OnlineMapsVector2d>();
					foreach (object item in coordinates)
					{
						IEnumerable pair = item as IEnumerable;
						double x = 0d;
						double y = 0d;
						bool hasX = false;
						// Only the first two values of each pair are read, for example [12.5,
						// 48.1, 300] gives (12.5, 48.1). A one-value pair leaves y at 0, and the
						// values must be boxed doubles.
						foreach (object value in pair)
						{
							if (hasX)
							{
								y = (double)value;
								break;
							}
							x = (double)value;
							hasX = true;
						}
						points.Add(new OnlineMapsVector2d(x, y));
					}
					return points;
				}
				// Any other Kind yields null.
				return null;
			}
		}
	}

	public class BoundingBox
	{
		public float MinX;
		public float MinY;
		public float MaxX;
		public float MaxY;
	}

	public class Polygon
	{
		public float MinX;
		public float MinY;
		public float MaxX;
		public float MaxY;
		public Vertex[] Vertices;
	}

	public class Vertex
	{
		public float X;
		public float Y;
		public int Code;
		public string Label;
		public int[] Indices;
	}

	/// <summary>
	/// Exactly five levels are stored as separate fields, so code that picks a level by number must
	/// map it to a field.
	/// </summary>
	public class LevelSet
	{
		public Level Level0;
		public Level Level1;
		public Level Level2;
		public Level Level3;
		public Level Level4;
	}

	public class Level
	{
		public int[][] Rows;
		public Sample[] Samples;
	}

	public class Sample
	{
		public int Id;
		public double X;
		public double Y;
	}
}
