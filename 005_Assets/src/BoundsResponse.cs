/*
 * Serializable holder for an array of areas, each given by two corners.
 */
using System;

[Serializable]
public class BoundsResponse : CoordinateHolder
{
	public Bounds2[] Entries;

	[Serializable]
	public class Bounds2
	{
		public OnlineMapsVector2d FirstCorner;

		public OnlineMapsVector2d SecondCorner;
	}
}
