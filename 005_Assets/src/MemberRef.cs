/*
 * Holds one member reference, made of a type name, a numeric ref kept as text and a role, and
 * moves it between XML attributes, a BinaryReader and a BinaryWriter. Every writer method here
 * writes the same three fields in the same order: the type name as a length-prefixed string, the
 * ref as an Int64, and the role as a length-prefixed string. The reader constructor reads them
 * back in that order, and MemberDoc calls one of these writers once per entry in its Members list.
 */
using System.Xml;
using System.IO;

public class MemberRef
{
    /// <summary>
    /// Stored as text but written as an Int64. If it does not parse, every writer throws after the
    /// type name has already been written, which leaves a partial record in the stream.
    /// </summary>
    public readonly string Ref;
    public readonly string Role;
    /// <summary>
    /// Written first in each record; its length prefix tells the reader where the ref begins.
    /// </summary>
    public readonly string TypeName;

    /// <summary>
    /// Example: type "x", ref "12", role "y" becomes 01 'x', then 0C followed by seven zero bytes,
    /// then 01 'y', twelve bytes in all.
    /// </summary>
    public void Serialize(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    /// <summary>
    /// Same bytes as Serialize; MemberDoc.Marshal calls this one.
    /// </summary>
    public void Store(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    /// <summary>
    /// Called by MemberDoc's Pickle, Archive and Push.
    /// </summary>
    public void Persist(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Emit(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    /// <summary>
    /// Called by MemberDoc.Serialize.
    /// </summary>
    public void Dump(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Encode(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Pickle(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Flush(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Output(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Record(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    /// <summary>
    /// Called by MemberDoc's Dump and Encode.
    /// </summary>
    public void Archive(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void WriteOut(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Commit(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Push(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Export(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Transmit(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Spool(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Stream(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Marshal(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Render(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Put(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Pack(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    /// <summary>
    /// Called by MemberDoc's Record and Pack.
    /// </summary>
    public void Ship(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    /// <summary>
    /// Reads fields in writer order, and ReadString expects the same length prefix that
    /// Write(string) produces. The ref returns as decimal text, so "0012" taken from XML is written
    /// as 12 and reads back as "12".
    /// </summary>
    public MemberRef(BinaryReader reader)
    {
        TypeName = reader.ReadString();
        Ref = reader.ReadInt64().ToString();
        Role = reader.ReadString();
    }

    public void Deliver(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Inscribe(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    public void Journal(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    /// <summary>
    /// All three attributes are required: a missing one makes the indexer return null, and Value
    /// then throws NullReferenceException. Ref is not checked as numeric here; a bad value shows up
    /// only when a writer runs.
    /// </summary>
    public MemberRef(XmlNode node)
    {
        TypeName = node.Attributes["type"].Value;
        Ref = node.Attributes["ref"].Value;
        Role = node.Attributes["role"].Value;
    }

    public void Etch(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }

    /// <summary>
    /// Called by MemberDoc.Put; writes the same three fields as every other writer.
    /// </summary>
    public void Compose(BinaryWriter writer)
    {
        writer.Write(TypeName);
        writer.Write(long.Parse(Ref));
        writer.Write(Role);
    }
}
