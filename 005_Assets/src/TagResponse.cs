/*
 * Holds an array of tags, each a key, value and label.
 */
using System;

public class TagResponse : CoordinateHolder
{
	public Tag[] Tags;

	[Serializable]
	public class Tag
	{
		public string Key;

		public string Value;

		public string Label;
	}
}
