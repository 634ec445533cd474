using System.IO;
using System.Xml;

public class KeyValueItem
{
    /// <summary>
    /// Both constructors set Key and Value once, so a pair that is written can be read back by the
    /// BinaryReader constructor in the same order.
    /// </summary>
    public readonly string Key;

    public readonly string Value;

    /// <summary>
    /// Writes Key and then Value, each as a length-prefixed string. With a UTF-8 writer, Key "id"
    /// and Value "7" become 0x02 'i' 'd' 0x01 '7'. Every writer method below writes the same bytes.
    /// </summary>
    public void SerializeTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void PersistTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void StoreTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void EmitTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public KeyValueItem(XmlNode node)
    {
        // Reads the attributes named "k" and "v". If either is absent, the indexer returns null
        // and reading .Value throws NullReferenceException.
        Key = node.Attributes["k"].Value;
        Value = node.Attributes["v"].Value;
    }

    /// <summary>
    /// The stream must hold Key before Value, each in BinaryWriter's length-prefixed string form.
    /// </summary>
    public KeyValueItem(BinaryReader reader)
    {
        // Throws EndOfStreamException if the stream ends before both strings are read.
        Key = reader.ReadString();
        Value = reader.ReadString();
    }

    public void DumpTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void WriteTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void SaveTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void OutputTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void ExportTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void RecordTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void StreamTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void PutTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void AppendTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    /// <summary>
    /// Writes no count or separator around the pair, so a reader must know how many pairs follow.
    /// </summary>
    public void FlushTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void TransferTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void WriteEntryTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void WriteKeyValueTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void EncodeTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void ArchiveTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void CommitTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void BufferTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void MarshalTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    public void WriteOutTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }

    /// <summary>
    /// Writes at the writer's current position and does not flush. The caller keeps ownership of
    /// the writer and its stream.
    /// </summary>
    public void PushTo(BinaryWriter writer)
    {
        writer.Write(Key);
        writer.Write(Value);
    }
}
