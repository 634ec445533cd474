/*
 * Serializable map item with a kind, texts and one position.
 */
using System;

[Serializable]
public class MapItem : CoordinateHolder
{
	public DualPositionState Kind;

	public string Name;

	public string Title;

	public string Description;

	public OnlineMapsVector2d Position;
}
