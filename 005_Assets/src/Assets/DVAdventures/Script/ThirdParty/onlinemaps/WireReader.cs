/*
 * Reads protocol-buffer wire data from a byte array with a single forward cursor that every read
 * advances. Callers loop on TryReadTag, which sets the field number and wire type, then either
 * call the reader that matches that type or call SkipField, so the cursor lands on the next tag.
 * Variable-length values, length prefixes and tags all go through ReadVarint.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class WireReader
{
	public enum WireType
	{
		VARINT = 0,
		FIXED64 = 1,
		BYTES = 2,
		FIXED32 = 5,
		UNDEFINED = 99
	}

	public int FieldNumber;

	public ulong Tag;

	public WireType CurrentWireType;

	private byte[] buffer;

	private ulong bufferLength;

	private ulong position;

	public float ReadFixedFloat()
	{
		byte[] array = new byte[4];
		Array.Copy(buffer, (int)position, array, 0, 4);
		position += 4uL;
		return BitConverter.ToSingle(array, 0);
	}

	/// <summary>
	/// Returns false only once the cursor has reached the end of the buffer. The low three bits of
	/// the tag are the wire type and the rest is the field number, so tag 0x12 gives field 2 and
	/// type BYTES.
	/// </summary>
	public bool TryReadTag()
	{
		if (position >= bufferLength)
		{
			return false;
		}
		Tag = (ulong)ReadVarint();
		FieldNumber = (int)Tag >> 3;
		CurrentWireType = (WireType)(Tag & 7);
		return true;
	}

	public WireReader(byte[] buffer)
	{
		this.buffer = buffer;
		bufferLength = (uint)this.buffer.Length;
		CurrentWireType = WireType.UNDEFINED;
	}

	/// <summary>
	/// Reads a length prefix, then decodes varints until the cursor passes start plus that length,
	/// truncating each value to uint.
	/// </summary>
	public List<uint> ReadPackedVarints()
	{
		List<uint> list = new List<uint>(200);
		ulong size = (ulong)ReadVarint();
		ulong start = position;
		ulong end = start + size;
		while (position < end)
		{
			uint item = (uint)ReadVarint();
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// Each byte adds its low seven bits at the next higher position, and a clear top bit ends the
	/// value, so 0xAC 0x02 gives 44 + (2 &lt;&lt; 7) = 300. Once ten bytes have all had the top bit
	/// set, shift reaches 70 and the loop throws.
	/// </summary>
	public long ReadVarint()
	{
		int shift = 0;
		long result = 0L;
		while (shift < 64)
		{
			byte current = buffer[position];
			result |= (long)(current & 0x7F) << shift;
			position++;
			if ((current & 0x80) == 0)
			{
				return result;
			}
			shift += 7;
		}
		throw new ArgumentException("Invalid varint");
	}

	public byte[] ReadBytes()
	{
		ulong size = (ulong)ReadVarint();
		byte[] array = new byte[size];
		Array.Copy(buffer, (int)position, array, 0, (int)size);
		position += size;
		return array;
	}

	public double ReadDouble()
	{
		byte[] array = new byte[8];
		Array.Copy(buffer, (int)position, array, 0, 8);
		position += 8uL;
		return BitConverter.ToDouble(array, 0);
	}

	/// <summary>
	/// Moves the cursor past the current field's value according to the wire type set by
	/// TryReadTag.
	/// </summary>
	public void SkipField()
	{
		switch (CurrentWireType)
		{
		case WireType.VARINT:
			ReadVarint();
			break;
		case WireType.BYTES:
		{
			ulong size = (ulong)ReadVarint();
			position += size;
			break;
		}
		case WireType.FIXED32:
			position += 4uL;
			break;
		case WireType.FIXED64:
			position += 8uL;
			break;
		}
	}

	public byte[] ReadLengthPrefixedBytes()
	{
		ulong size = (ulong)ReadVarint();
		byte[] array = new byte[size];
		Array.Copy(buffer, (int)position, array, 0, (int)size);
		position += size;
		return array;
	}

	/// <summary>
	/// Unlike ReadBytes, the byte count comes from the caller, so any length prefix must already
	/// have been read.
	/// </summary>
	public string ReadUtf8String(ulong length)
	{
		byte[] array = new byte[length];
		Array.Copy(buffer, (int)position, array, 0, (int)length);
		position += length;
		return Encoding.UTF8.GetString(array, 0, array.Length);
	}
}
