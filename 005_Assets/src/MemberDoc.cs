/*
 * Converts one record, made of an id, a list of member references and a list of key-value tags,
 * between XML, a binary stream and back. Two constructors fill the object, one from an XML element
 * and one from a BinaryReader. Each writer method emits the same outline: the id as an Int64, an
 * Int32 member count followed by each member, then an Int32 tag count followed by each tag. The
 * reader constructor consumes fields in exactly that order, so a writer's output reads back only
 * if it keeps this order and its tag bytes match what KeyValueItem's reader constructor expects.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

/// <summary>
/// Id and Tags are not declared here, so they come from TaggedItem; both constructors assign them
/// before any writer can run.
/// </summary>
public class MemberDoc : TaggedItem
{
    /// <summary>
    /// Readonly only stops reassignment after construction, so entries can still be added or
    /// removed. Its Count at write time becomes the Int32 prefix the reader uses.
    /// </summary>
    public readonly List<MemberRef> Members;

    /// <summary>
    /// Members go through MemberRef.Dump, which writes type name, numeric ref and role like every
    /// MemberRef writer. Tags go through KeyValueItem.FlushTo.
    /// </summary>
    public void Serialize(BinaryWriter writer)
    {
        // long.Parse throws when Id is null, not an integer, or outside the Int64 range. Because
        // this is the first write, nothing reaches the stream in that case. Example: an Id of
        // "007" is written as 7 and read back as "7".
        writer.Write(long.Parse(Id));
        // Written as four little-endian bytes; the reader constructor loops this many times for
        // MemberRef records, so it must precede them.
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Dump(writer);
        }
        // The tag count comes only after every member record, which is where the reader
        // constructor looks for it.
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.FlushTo(writer);
        }
    }

    /// <summary>
    /// Same outline as Serialize; MemberRef.Marshal writes the same member bytes as Dump, while
    /// tags go through RecordTo.
    /// </summary>
    public void Store(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Marshal(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.RecordTo(writer);
        }
    }

    /// <summary>
    /// Member bytes come from MemberRef.Flush, identical to the other member writers; tags use
    /// TransferTo.
    /// </summary>
    public void Persist(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Flush(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.TransferTo(writer);
        }
    }

    public void Emit(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Emit(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.SerializeTo(writer);
        }
    }

    /// <summary>
    /// MemberRef.Archive is shared with Encode, so the two differ only in the tag call.
    /// </summary>
    public void Dump(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Archive(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.EmitTo(writer);
        }
    }

    public void Encode(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Archive(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.CommitTo(writer);
        }
    }

    public void Pickle(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Persist(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.WriteOutTo(writer);
        }
    }

    /// <summary>
    /// Mirrors the writer outline: Int64 id, Int32 member count, that many MemberRef records, Int32
    /// tag count, that many KeyValueItem records. A stream that ends early makes the reader throw
    /// EndOfStreamException partway, so no half-filled object is returned.
    /// </summary>
    public MemberDoc(BinaryReader reader)
    {
        // The id comes back as decimal text, so its string form is normalized: any text that
        // parsed to 42 returns as "42".
        Id = reader.ReadInt64().ToString();
        Members = new List<MemberRef>();
        Tags = new List<KeyValueItem>();
        {
            // A zero or negative count leaves the loop body unrun and the list empty rather than
            // throwing.
            int memberCount = reader.ReadInt32();
            for (int i = 0; i < memberCount; i++)
            {
                Members.Add(new MemberRef(reader));
            }
        }
        {
            // Read only after all member records, matching the order the writers use.
            int tagCount = reader.ReadInt32();
            for (int i = 0; i < tagCount; i++)
            {
                Tags.Add(new KeyValueItem(reader));
            }
        }
    }

    public void Flush(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Inscribe(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.AppendTo(writer);
        }
    }

    public void Output(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Deliver(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.BufferTo(writer);
        }
    }

    public void Record(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Ship(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.WriteOutTo(writer);
        }
    }

    public void Archive(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Persist(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.RecordTo(writer);
        }
    }

    /// <summary>
    /// Only direct children are walked. Elements named "member" and "tag" are collected in document
    /// order, and any other child, such as text or comment nodes, falls through the switch. Name
    /// matching is case-sensitive, so "Member" is skipped.
    /// </summary>
    public MemberDoc(XmlNode node)
    {
        // A missing id attribute makes the indexer return null, and reading Value then throws
        // NullReferenceException. The text is not checked as numeric here; that happens only when
        // a writer calls long.Parse.
        Id = node.Attributes["id"].Value;
        Members = new List<MemberRef>();
        Tags = new List<KeyValueItem>();
        foreach (XmlNode child in node.ChildNodes)
        {
            switch (child.Name)
            {
                case "member":
                    Members.Add(new MemberRef(child));
                    break;
                case "tag":
                    Tags.Add(new KeyValueItem(child));
                    break;
            }
        }
    }

    public void WriteOut(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Stream(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.StoreTo(writer);
        }
    }

    /// <summary>
    /// Members go through Etch, which writes the same three fields as the other member writers;
    /// tags use MarshalTo.
    /// </summary>
    public void Commit(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Etch(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.MarshalTo(writer);
        }
    }

    public void Push(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Persist(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.WriteEntryTo(writer);
        }
    }

    public void Export(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Transmit(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.AppendTo(writer);
        }
    }

    /// <summary>
    /// Uses MemberRef.Serialize for members and WriteKeyValueTo for tags.
    /// </summary>
    public void Transmit(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Serialize(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.WriteKeyValueTo(writer);
        }
    }

    public void Spool(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Save(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.EmitTo(writer);
        }
    }

    public void Stream(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Inscribe(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.DumpTo(writer);
        }
    }

    public void Marshal(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Store(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.EncodeTo(writer);
        }
    }

    public void Render(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Deliver(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.MarshalTo(writer);
        }
    }

    public void Put(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Compose(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.CommitTo(writer);
        }
    }

    /// <summary>
    /// MemberRef.Ship is shared with Record; the tag call differs.
    /// </summary>
    public void Pack(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Ship(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.WriteTo(writer);
        }
    }

    /// <summary>
    /// Members go through Journal and tags through OutputTo; the id and count fields match every
    /// other writer.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(long.Parse(Id));
        writer.Write(Members.Count);
        foreach (var item in Members)
        {
            item.Journal(writer);
        }
        writer.Write(Tags.Count);
        foreach (var item in Tags)
        {
            item.OutputTo(writer);
        }
    }
}
