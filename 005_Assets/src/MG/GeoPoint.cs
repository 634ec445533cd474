/*
 * Converts a point, made of a numeric id, a latitude, a longitude and a list of tags, between an
 * XML element and a compact binary record. One constructor builds a point from an XmlNode's id,
 * lat and lon attributes and its child nodes, and the other builds it from a BinaryReader. Every
 * WriteBinary method writes the same header: an Int64 id, two Singles and an Int32 tag count. Each
 * then hands the writer to every tag in list order, and the methods differ only in which
 * KeyValueItem method writes a tag. The header order must match what the BinaryReader constructor
 * reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;


public class GeoPoint : TaggedItem
{
	/// <summary>
	/// Being readonly, the coordinates are fixed once a constructor has set them, so changing a
	/// position means building a new GeoPoint.
	/// </summary>
	public readonly float Latitude; // lat
	public readonly float Longitude; // lon
	/// <summary>
	/// Neither the binary writers nor either constructor touch this field, so a point rebuilt from
	/// bytes or XML holds 0 here until other code sets it.
	/// </summary>
	public int Ordinal;

	  /// <summary>
	  /// BinaryWriter makes the header 20 bytes: 8 for the id, 4 for each coordinate and 4 for the
	  /// count. Example: Id "42" with two tags writes 42 as an Int64, the two floats and the value
	  /// 2, then whatever PersistTo writes for each tag. long.Parse throws on a null, non-numeric
	  /// or out-of-range Id before this method has written any byte for the point.
	  /// </summary>
	  public void WriteBinary(BinaryWriter writer){
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags){
			tag.PersistTo(writer);
		}
	  }

	/// <summary>
	/// The count goes before the tags so a reader knows how many tag records follow. The loop must
	/// not see the list change while it runs, or foreach throws InvalidOperationException after the
	/// header is already written.
	/// </summary>
	public void WriteBinaryTree(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.AppendTo(writer);
		}
	}
	  public void WriteBinaryChain(BinaryWriter writer){
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags){
			tag.SerializeTo(writer);
		}
	  }

	  public void WriteBinaryBranch(BinaryWriter writer){
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags){
			tag.EncodeTo(writer);
		}
	  }
	public void WriteBinaryLeaf(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.WriteKeyValueTo(writer);
		}
	}

	public void WriteBinaryRecord(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.PutTo(writer);
		}
	}
	public void WriteBinaryEntries(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.StoreTo(writer);
		}
	}

	  /// <summary>
	  /// Reads the fields in the order the writers emit them. The id comes back as the long's
	  /// decimal text, so an Id "007" that was written as the number 7 reads back as "7". A
	  /// truncated stream makes the BinaryReader throw EndOfStreamException partway through.
	  /// </summary>
	  public GeoPoint(BinaryReader reader){
		this.Id = reader.ReadInt64().ToString();
		this.Latitude = reader.ReadSingle();
		this.Longitude = reader.ReadSingle();
		this.Tags = new List<KeyValueItem>();
		// A count of zero leaves Tags empty, and a negative count skips the loop. Each
		// KeyValueItem is built from the same reader, so it must consume exactly its own bytes for
		// the next tag to start at the right place.
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++){
			this.Tags.Add(new KeyValueItem(reader));
		}
	  }


	/// <summary>
	/// The header is identical across writers, so output from writers that call different tag
	/// methods can only differ after the first 20 bytes.
	/// </summary>
	public void WriteBinaryPayload(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.FlushTo(writer);
		}
	}
	  public void WriteBinaryFrame(BinaryWriter writer){
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags){
			tag.ArchiveTo(writer);
		}
	  }

	  public void WriteBinaryBlock(BinaryWriter writer){
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags){
			tag.SaveTo(writer);
		}
	  }
	  public void WriteBinaryGroup(BinaryWriter writer){
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags){
			tag.AppendTo(writer);
		}
	  }
	  public void WriteBinarySegment(BinaryWriter writer){
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags){
			tag.TransferTo(writer);
		}
	  }

	public void WriteBinaryNode(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.WriteOutTo(writer);
		}
	}
	  public void WriteBinaryHeader(BinaryWriter writer){
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags){
			tag.PushTo(writer);
		}
	  }

	  public void WriteBinaryItem(BinaryWriter writer){
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags){
			tag.BufferTo(writer);
		}
	  }

	public void WriteBinaryRow(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.WriteEntryTo(writer);
		}
	}
	/// <summary>
	/// This method and WriteBinaryNode both call WriteOutTo, so for the same point they issue the
	/// same sequence of calls on the writer.
	/// </summary>
	public void WriteBinaryCell(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.WriteOutTo(writer);
		}
	}
	/// <summary>
	/// Both this method and WriteBinaryBody call CommitTo, so they issue the same call sequence.
	/// </summary>
	public void WriteBinaryColumn(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (var tag in this.Tags)
		{
			tag.CommitTo(writer);
		}
	}
	public void WriteBinaryBody(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.CommitTo(writer);
		}
	}
	public void WriteBinaryTrailer(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.RecordTo(writer);
		}
	}
	public void WriteBinaryFooter(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.WriteTo(writer);
		}
	}
	public void WriteBinaryStream(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.WriteKeyValueTo(writer);
		}
	}
	public void WriteBinaryCoords(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.WriteEntryTo(writer);
		}
	}
	public void WriteBinaryPoint(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.RecordTo(writer);
		}
	}
	  /// <summary>
	  /// The id, lat and lon attributes are required: a missing one makes the indexer return null,
	  /// and reading Value throws NullReferenceException. The id text is kept as it is, but the
	  /// binary writers pass it to long.Parse, so an id that is not a whole number loads from XML
	  /// yet fails when written to binary.
	  /// </summary>
	  public GeoPoint(XmlNode node){
		this.Id = node.Attributes["id"].Value;
		// The number format comes from CultureSettings.FormatProvider instead of the current
		// thread culture. With a provider that uses '.', the text "52.5" parses to 52.5f.
		this.Latitude = float.Parse(node.Attributes["lat"].Value, CultureSettings.FormatProvider);
		this.Longitude = float.Parse(node.Attributes["lon"].Value, CultureSettings.FormatProvider);
		this.Tags = new List<KeyValueItem>();
		// Every child node becomes one tag in document order, whatever its name or node type. No
		// child is skipped here, so KeyValueItem(XmlNode) must handle each kind of node the
		// element contains.
		foreach (XmlNode child in node.ChildNodes){
			this.Tags.Add(new KeyValueItem(child));
		}
	  }
	public void WriteBinaryPair(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.TransferTo(writer);
		}
	}
	public void WriteBinaryOffset(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.ArchiveTo(writer);
		}
	}
	public void WriteBinaryMark(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.ArchiveTo(writer);
		}
	}
	public void WriteBinaryStamp(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.PersistTo(writer);
		}
	}
	/// <summary>
	/// This method, WriteBinaryFrame, WriteBinaryOffset and WriteBinaryMark all call ArchiveTo, so
	/// they issue the same call sequence.
	/// </summary>
	public void WriteBinaryTag(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.ArchiveTo(writer);
		}
	}
	public void WriteBinaryLabel(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.PersistTo(writer);
		}
	}
	public void WriteBinaryFlag(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.BufferTo(writer);
		}
	}
	/// <summary>
	/// This method issues the same calls as WriteBinaryChain. As in every writer here, nothing is
	/// flushed or closed: the caller owns the BinaryWriter and decides when its buffer reaches the
	/// stream.
	/// </summary>
	public void WriteBinaryBuffer(BinaryWriter writer)
	{
		writer.Write(long.Parse(this.Id));
		writer.Write(this.Latitude);
		writer.Write(this.Longitude);
		writer.Write(this.Tags.Count);
		foreach (KeyValueItem tag in this.Tags)
		{
			tag.SerializeTo(writer);
		}
	}
}
