/*
 * Holds a way as an id, an ordered list of node references and a list of tags, filled either from
 * an XML element with nd and tag children or from a binary stream. The WriteBinaryVariant methods
 * all write the same header: the id as an Int64, an Int32 reference count, each node reference as
 * an Int64, then an Int32 tag count. They differ only in which KeyValueItem method writes each
 * tag, so KeyValueItem decides the tag bytes. The BinaryReader constructor reads that same header
 * and passes each tag to KeyValueItem's reader constructor, so a stream reads back correctly only
 * when the per-tag writer and that constructor agree.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class Way2 : TaggedItem {
	
	/// <summary>
	/// Node ids kept as decimal text in document order, with duplicates kept. They are parsed to
	/// long only when written, so a non-numeric ref goes unnoticed until a WriteBinaryVariant call
	/// throws.
	/// </summary>
	public List<string> NodeRefs;
	public List<Way2> ChildWays;
	
	/// <summary>
	/// NodeRefs stays null here, so it must be assigned before any WriteBinaryVariant call, which
	/// reads NodeRefs.Count first.
	/// </summary>
	public Way2() {

	}

	/// <summary>
	/// Worked size: a way with 3 refs and 2 tags takes 8 + 4 + 3×8 + 4 = 40 bytes before the tag
	/// data, with every integer little-endian as BinaryWriter writes it.
	/// </summary>
	public void WriteBinaryVariant01(BinaryWriter bw) {
		// long.Parse throws FormatException on non-numeric text and OverflowException outside the
		// Int64 range, and here that happens before anything is written.
		bw.Write(long.Parse(Id));
		// The Int32 count prefix is what tells the reader how many Int64 values follow, so it must
		// be written before the refs and must equal the number written.
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			// A ref that fails to parse partway through leaves the id, the count and the earlier
			// refs already in the stream, so the output is left cut short.
			bw.Write(long.Parse(node));
		}

		// Tags get the same count-then-items layout as refs, but each tag's bytes come wholly from
		// the KeyValueItem call below.
		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.AppendTo(bw);
		}
	}

	public void WriteBinaryVariant02(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteOutTo(bw);
		}
	}

	public void WriteBinaryVariant03(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.DumpTo(bw);
		}
	}

	public void WriteBinaryVariant04(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.CommitTo(bw);
		}
	}

	public void WriteBinaryVariant05(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.ArchiveTo(bw);
		}
	}

	/// <summary>
	/// Calls the same per-tag method as WriteBinaryVariant01, 09 and 15, so all four produce
	/// identical bytes for the same way.
	/// </summary>
	public void WriteBinaryVariant06(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.AppendTo(bw);
		}
	}

	public void WriteBinaryVariant07(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.StoreTo(bw);
		}
	}

	public void WriteBinaryVariant08(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteEntryTo(bw);
		}
	}

	public void WriteBinaryVariant09(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.AppendTo(bw);
		}
	}

	/// <summary>
	/// Builds a way from an XML element: the id attribute becomes Id, and child elements are
	/// scanned once in document order.
	/// </summary>
	public Way2(XmlNode XMLNode) {
		// A missing id attribute makes the indexer return null, and reading .Value then throws
		// NullReferenceException.
		Id = XMLNode.Attributes["id"].Value;
		NodeRefs = new List<string>();
		Tags = new List<KeyValueItem>();
		// Children with any other name are skipped, including whitespace and comment nodes, whose
		// names are "#text" and "#comment".
		foreach (XmlNode node in XMLNode.ChildNodes) {
			if (node.Name == "nd") {
				// The ref attribute is stored as it stands, without parsing; a nd element with no
				// ref attribute throws NullReferenceException.
				NodeRefs.Add(node.Attributes["ref"].Value);
			}
			else if (node.Name == "tag") {
				// Each tag element is turned into a KeyValueItem in order, so tag order follows
				// the XML.
				Tags.Add(new KeyValueItem(node));
			}
		}
	}

	public void WriteBinaryVariant10(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.ExportTo(bw);
		}
	}

	public void WriteBinaryVariant11(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.SerializeTo(bw);
		}
	}

	public void WriteBinaryVariant12(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteEntryTo(bw);
		}
	}

	public void WriteBinaryVariant13(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.CommitTo(bw);
		}
	}

	public void WriteBinaryVariant14(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.MarshalTo(bw);
		}
	}

	public void WriteBinaryVariant15(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.AppendTo(bw);
		}
	}

	public void WriteBinaryVariant16(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteOutTo(bw);
		}
	}

	public void WriteBinaryVariant17(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.ArchiveTo(bw);
		}
	}

	public void WriteBinaryVariant18(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.EmitTo(bw);
		}
	}

	/// <summary>
	/// Reads exactly the header the writers produce, in the same order. Reading from the wrong
	/// offset shifts every later field, because the stream carries no markers.
	/// </summary>
	public Way2(BinaryReader reader) {
		// Id goes through long and back to text, so an XML id of "007" written and read again
		// becomes "7". The same holds for each ref.
		Id = reader.ReadInt64().ToString();
		NodeRefs = new List<string>();
		Tags = new List<KeyValueItem>();
		// A count of zero or below makes the loop run no times. A stream that ends early makes
		// ReadInt64 throw EndOfStreamException.
		int ref_count = reader.ReadInt32();
		for (int i = 0; i < ref_count; i++) {
			NodeRefs.Add(reader.ReadInt64().ToString());
		}

		int tag_count = reader.ReadInt32();
		for (int i = 0; i < tag_count; i++) {
			// KeyValueItem's reader constructor must consume exactly the bytes its writer
			// produced, or the next way in the same stream is read from the wrong position.
			Tags.Add(new KeyValueItem(reader));
		}
	}

	public void WriteBinaryVariant19(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.EncodeTo(bw);
		}
	}

	public void WriteBinaryVariant20(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.TransferTo(bw);
		}
	}

	public void WriteBinaryVariant21(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteTo(bw);
		}
	}

	public void WriteBinaryVariant22(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteOutTo(bw);
		}
	}

	public void WriteBinaryVariant23(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.RecordTo(bw);
		}
	}

	public void WriteBinaryVariant24(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.PersistTo(bw);
		}
	}

	public void WriteBinaryVariant25(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.PersistTo(bw);
		}
	}

	/// <summary>
	/// This is the only variant that uses PushTo; its output matches the others except in the tag
	/// bytes.
	/// </summary>
	public void WriteBinaryVariant26(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.PushTo(bw);
		}
	}

	public void WriteBinaryVariant27(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.StoreTo(bw);
		}
	}

	public void WriteBinaryVariant28(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.SerializeTo(bw);
		}
	}

	public void WriteBinaryVariant29(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.FlushTo(bw);
		}
	}

	/// <summary>
	/// Same per-tag call as WriteBinaryVariant11, 28 and 45, so the four write identical streams.
	/// </summary>
	public void WriteBinaryVariant30(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.SerializeTo(bw);
		}
	}

	public void WriteBinaryVariant31(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.EmitTo(bw);
		}
	}

	public void WriteBinaryVariant32(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteEntryTo(bw);
		}
	}

	public void WriteBinaryVariant33(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.TransferTo(bw);
		}
	}

	public void WriteBinaryVariant34(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.OutputTo(bw);
		}
	}

	public void WriteBinaryVariant35(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteEntryTo(bw);
		}
	}

	public void WriteBinaryVariant36(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteKeyValueTo(bw);
		}
	}

	/// <summary>
	/// Identical in every step to WriteBinaryVariant36.
	/// </summary>
	public void WriteBinaryVariant37(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteKeyValueTo(bw);
		}
	}

	public void WriteBinaryVariant38(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.EncodeTo(bw);
		}
	}

	public void WriteBinaryVariant39(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.PutTo(bw);
		}
	}

	/// <summary>
	/// Same output as WriteBinaryVariant21 and 42, since all three call WriteTo for each tag.
	/// </summary>
	public void WriteBinaryVariant40(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteTo(bw);
		}
	}

	public void WriteBinaryVariant41(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.PersistTo(bw);
		}
	}

	public void WriteBinaryVariant42(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.WriteTo(bw);
		}
	}

	public void WriteBinaryVariant43(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.TransferTo(bw);
		}
	}

	public void WriteBinaryVariant44(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.StreamTo(bw);
		}
	}

	public void WriteBinaryVariant45(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.SerializeTo(bw);
		}
	}

	public void WriteBinaryVariant46(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.StreamTo(bw);
		}
	}

	/// <summary>
	/// Same output as WriteBinaryVariant14, since both call MarshalTo for each tag.
	/// </summary>
	public void WriteBinaryVariant47(BinaryWriter bw) {
		bw.Write(long.Parse(Id));
		bw.Write(NodeRefs.Count);
		foreach (string node in NodeRefs)
		{
			bw.Write(long.Parse(node));
		}

		bw.Write(Tags.Count);
		foreach (KeyValueItem tag in Tags) {
			tag.MarshalTo(bw);
		}
	}
}
