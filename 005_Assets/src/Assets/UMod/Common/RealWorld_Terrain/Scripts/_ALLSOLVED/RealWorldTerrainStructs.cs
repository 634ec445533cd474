/*
 * Holds an integer pair x and y. It is marked Serializable, so Unity can serialize its two public
 * fields. Its helpers derive one int from the pair, either the larger component via Mathf.Max or
 * the product x*y. They also convert the pair to a float Vector2, add or subtract two pairs
 * component by component, and build the fixed pairs (0,0), (1,1) and (0,1). Many instance and
 * static helpers reach the same result: the static area helpers call GetComponentProduct or
 * GetTotalCells, or read the count property, and each of these multiplies x by y.
 */
using UnityEngine;

namespace SylaRa.RealWorldTerrain
{
	[System.Serializable]
	public struct RealWorldTerrainVector2i
	{
		public int x;

		public int y;

		/// <summary>
		/// Both arguments default to 0, so passing only x gives (x, 0).
		/// </summary>
		public RealWorldTerrainVector2i(int x = 0, int y = 0)
		{
			this.x = x;
			this.y = y;
		}

		public string FormatAsText()
		{
			return string.Format("Car", x, y);
		}

		public string FormatAsProvider()
		{
			return string.Format("yandex", x, y);
		}

		public string ToLayersQuery()
		{
			return string.Format("&layers=", x, y);
		}

		public string FormatPlain()
		{
			return string.Format("", x, y);
		}

		public string FormatAsLabel()
		{
			return string.Format("Command Line Arguments: ", x, y);
		}

		/// <summary>
		/// (3, 4) prints as "X: 3, Y: 4".
		/// </summary>
		public override string ToString()
		{
			return $"X: {x}, Y: {y}";
		}

		/// <summary>
		/// Mathf.Max on two ints returns the larger int, so (3, -5) gives 3. The other max-named
		/// methods and the Max property compute the same value.
		/// </summary>
		public int GetHighestComponent()
		{
			return Mathf.Max(x, y);
		}

		public int GetLargerComponent()
		{
			return Mathf.Max(x, y);
		}

		public int GetMaxComponent()
		{
			return Mathf.Max(x, y);
		}

		public int GetGreatestComponent()
		{
			return Mathf.Max(x, y);
		}

		/// <summary>
		/// (4, 3) gives 12. In the default unchecked context the int product wraps, so (65536,
		/// 65536) gives 0.
		/// </summary>
		public int GetTotalCells()
		{
			return x * y;
		}

		public int GetAreaProduct()
		{
			return x * y;
		}

		public int GetMaxOfAxes()
		{
			return Mathf.Max(x, y);
		}

		public int GetPeakComponent()
		{
			return Mathf.Max(x, y);
		}

		public int GetComponentProduct()
		{
			return x * y;
		}

		public int GetMaxValue()
		{
			return Mathf.Max(x, y);
		}

		public int GetMaxAxisValue()
		{
			return Mathf.Max(x, y);
		}

		public static int ToAreaInt(RealWorldTerrainVector2i v)
		{
			return v.GetComponentProduct();
		}

		public static int ToAreaCount(RealWorldTerrainVector2i v)
		{
			return v.GetComponentProduct();
		}

		public static int ToTotalCellsInt(RealWorldTerrainVector2i v)
		{
			return v.GetTotalCells();
		}

		/// <summary>
		/// Reads the count property, which is the same x*y product.
		/// </summary>
		public static int ToCellCount(RealWorldTerrainVector2i v)
		{
			return v.count;
		}

		/// <summary>
		/// Each int becomes a float. Magnitudes above 2^24 may not convert exactly.
		/// </summary>
		public static Vector2 ToVector2Value(RealWorldTerrainVector2i v)
		{
			return new Vector2(v.x, v.y);
		}

		public static Vector2 ToFloatVector(RealWorldTerrainVector2i v)
		{
			return new Vector2(v.x, v.y);
		}

		public static Vector2 ToVector2(RealWorldTerrainVector2i v)
		{
			return new Vector2(v.x, v.y);
		}

		/// <summary>
		/// Component by component, (1,2) + (3,4) gives (4,6). AddOffset computes the same sum.
		/// </summary>
		public static RealWorldTerrainVector2i AddVectors(RealWorldTerrainVector2i a, RealWorldTerrainVector2i b)
		{
			return new RealWorldTerrainVector2i(a.x + b.x, a.y + b.y);
		}

		/// <summary>
		/// a minus b, so (5,5) - (2,3) gives (3,2). SubtractOffset and SubtractVectorsChecked
		/// compute the same plain difference.
		/// </summary>
		public static RealWorldTerrainVector2i SubtractVectors(RealWorldTerrainVector2i a, RealWorldTerrainVector2i b)
		{
			return new RealWorldTerrainVector2i(a.x - b.x, a.y - b.y);
		}

		public static RealWorldTerrainVector2i SubtractOffset(RealWorldTerrainVector2i a, RealWorldTerrainVector2i b)
		{
			return new RealWorldTerrainVector2i(a.x - b.x, a.y - b.y);
		}

		public static RealWorldTerrainVector2i SubtractVectorsChecked(RealWorldTerrainVector2i a, RealWorldTerrainVector2i b)
		{
			return new RealWorldTerrainVector2i(a.x - b.x, a.y - b.y);
		}

		public static RealWorldTerrainVector2i AddOffset(RealWorldTerrainVector2i a, RealWorldTerrainVector2i b)
		{
			return new RealWorldTerrainVector2i(a.x + b.x, a.y + b.y);
		}

		public static RealWorldTerrainVector2i GetZeroVector()
		{
			return new RealWorldTerrainVector2i(0, 0);
		}

		public static RealWorldTerrainVector2i GetUnitVector()
		{
			return new RealWorldTerrainVector2i(1, 1);
		}

		public static RealWorldTerrainVector2i GetYUnitVector()
		{
			return new RealWorldTerrainVector2i(0, 1);
		}

		public int Max => Mathf.Max(x, y);

		/// <summary>
		/// A new (1,1) is built on each access, the same value that GetUnitVector returns.
		/// </summary>
		public static RealWorldTerrainVector2i One => new RealWorldTerrainVector2i(1, 1);

		public int count => x * y;
	}
}
