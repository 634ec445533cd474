/*
 * Converts between text and hexadecimal through UTF-16 little-endian bytes. HexToString reads
 * plain hex digits, StringToHex writes hyphen-separated pairs, and DecodeHexPairs reads fixed
 * six-character groups.
 */
using System;
using System.Linq;
using System.Text;

public static class HexCodec
{
	public static string HexToString(string hexText)
	{
		HexReader reader = new HexReader
		{
			hex = hexText
		};
		// Each even index starts a two-digit byte, so the input needs an even length. Reversing
		// the whole array flips both the character order and the bytes inside each character, e.g.
		// "00410042" gives bytes 00 41 00 42, reversed to 42 00 41 00, which decodes as "BA".
		byte[] bytes = Enumerable.Range(0, reader.hex.Length)
			.Where(x => x % 2 == 0)
			.Select(reader.ParseByteAt)
			.Reverse()
			.ToArray();
		return Encoding.Unicode.GetString(bytes);
	}

	public static string StringToHex(string text)
	{
		// The output is uppercase pairs joined by hyphens, e.g. "A" becomes "41-00".
		return global::System.BitConverter.ToString(global::System.Text.Encoding.Unicode.GetBytes(text));
	}

	public static string DecodeHexPairs(string encoded)
	{
		string result = "";
		string remaining = encoded;
		// Integer division means any trailing characters after the last full six-character group
		// are ignored.
		int count = encoded.Length / 6;
		for (int i = 0; i <= count - 1; i++)
		{
			string pair = "";
			// The first two characters of each group are skipped unchecked. For example, "xx0041"
			// leaves "0041": 00 becomes the high byte and 41 the low byte, which decodes to "A".
			pair = remaining.Substring(0, 6).Substring(2);
			remaining = remaining.Substring(6);
			byte[] bytes = new byte[2];
			bytes[1] = byte.Parse(int.Parse(pair.Substring(0, 2), global::System.Globalization.NumberStyles.HexNumber).ToString());
			bytes[0] = byte.Parse(int.Parse(pair.Substring(2, 2), global::System.Globalization.NumberStyles.HexNumber).ToString());
			result += global::System.Text.Encoding.Unicode.GetString(bytes);
		}
		return result;
	}

	/// <summary>
	/// Holds the hex string so that ParseByteAt can be passed directly as the Select delegate.
	/// </summary>
	private sealed class HexReader
	{
		public string hex;

		internal byte ParseByteAt(int index)
		{
			return Convert.ToByte(hex.Substring(index, 2), 16);
		}
	}
}
