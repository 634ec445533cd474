/*
 * Serializable list of suggestions, each with text, score, name, offset, position and category.
 */
using System;

[Serializable]
public class SuggestionResponse : CoordinateHolder
{
	/// <summary>
	/// The alias attribute lists both keys for the JSON reader to map onto this array.
	/// </summary>
	[JsonReader.JsonAlias(new string[]
	{
		"suggestions",
		"blends"
	})]
	public Suggestion[] Suggestions;

	[Serializable]
	public class Suggestion
	{
		public string Text;

		public int Score;

		public string Name;

		public int Offset;

		public OnlineMapsVector2d Position;

		public string Category;
	}
}
