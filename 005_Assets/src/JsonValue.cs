/*
 * Represents a single JSON scalar with a kind tag, writes it as JSON text, and converts it to
 * requested .NET types. The Value setter sorts incoming objects into the five kinds: float becomes
 * double, int, short and byte become long, and null or DBNull become NULL. WriteTo picks the
 * output form by kind and sends strings through WriteEscapedString, while ToObject simply
 * delegates to ConvertTo. Indexers and Select return null because a scalar has no children, and
 * enumeration yields the node itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

public class JsonValue : JsonNode
{
	/// <summary>
	/// Set by the Value setter or passed directly to the two-argument constructor; WriteTo,
	/// ToString and ConvertTo all branch on it.
	/// </summary>
	private JsonValue.ValueKind valueKind;

	private object storedValue;

	public override void WriteTo(StringBuilder builder)
	{
		if (this.valueKind == JsonValue.ValueKind.STRING)
		{
			this.WriteEscapedString(builder);
			return;
		}
		if (this.valueKind == JsonValue.ValueKind.NULL)
		{
			builder.Append("null");
			return;
		}
		if (this.valueKind == JsonValue.ValueKind.BOOLEAN)
		{
			builder.Append(((bool)this.storedValue) ? "true" : "false");
			return;
		}
		if (this.valueKind == JsonValue.ValueKind.DOUBLE)
		{
			// Formatting uses CultureSettings.FormatProvider rather than the thread culture, so
			// the decimal separator depends only on that provider.
			builder.Append(((double)this.storedValue).ToString(CultureSettings.FormatProvider));
			return;
		}
		// LONG values reach here, and Append(object) writes them with their own ToString.
		builder.Append(this.storedValue);
	}

	public override JsonNode this[string key]
	{
		get
		{
			return null;
		}
	}

	public JsonValue(object value)
	{
		this.Value = value;
	}

	public override JsonNode Select(string path)
	{
		return null;
	}

	public override string ToString()
	{
		if (this.Kind == JsonValue.ValueKind.NULL)
		{
			return "null";
		}
		if (this.Kind == JsonValue.ValueKind.DOUBLE)
		{
			return ((double)this.Value).ToString(CultureSettings.FormatProvider);
		}
		return this.Value.ToString();
	}

	/// <summary>
	/// Skips the setter's normalization, so the value's runtime type must match kind, or the
	/// (bool), (double) and (long) casts elsewhere throw InvalidCastException.
	/// </summary>
	public JsonValue(object value, JsonValue.ValueKind kind)
	{
		this.storedValue = value;
		this.valueKind = kind;
	}

	public object Value
	{
		get
		{
			return this.storedValue;
		}
		set
		{
			if (value == null || value is DBNull)
			{
				this.valueKind = JsonValue.ValueKind.NULL;
				this.storedValue = value;
				return;
			}
			if (value is string)
			{
				this.valueKind = JsonValue.ValueKind.STRING;
				this.storedValue = value;
				return;
			}
			if (value is double)
			{
				this.valueKind = JsonValue.ValueKind.DOUBLE;
				this.storedValue = (double)value;
				return;
			}
			if (value is float)
			{
				this.valueKind = JsonValue.ValueKind.DOUBLE;
				this.storedValue = (double)((float)value);
				return;
			}
			if (value is bool)
			{
				this.valueKind = JsonValue.ValueKind.BOOLEAN;
				this.storedValue = value;
				return;
			}
			if (value is long)
			{
				this.valueKind = JsonValue.ValueKind.LONG;
				this.storedValue = value;
				return;
			}
			// Widening to long lets ConvertTo unbox with (long); for example, an int 5 is stored
			// as a boxed 5L.
			if (value is int || value is short || value is byte)
			{
				this.valueKind = JsonValue.ValueKind.LONG;
				this.storedValue = Convert.ChangeType(value, typeof(long));
				return;
			}
			// Any other type, such as decimal, uint or ulong, is rejected.
			throw new Exception("Unknown type of value.");
		}
	}

	private void WriteEscapedString(StringBuilder builder)
	{
		builder.Append('"');
		string text = this.Value as string;
		// Holds the start index of the current run of plain characters, or -1 when no run is open,
		// so each run is copied with a single Append.
		int num = -1;
		int length = text.Length;
		for (int i = 0; i < length; i++)
		{
			char c = text[i];
			// Characters from space through 0x7F pass unescaped, except the quote and the
			// backslash.
			if (c >= ' ' && c < '\u0080' && c != '"' && c != '\\')
			{
				if (num == -1)
				{
					num = i;
				}
			}
			else
			{
				if (num != -1)
				{
					builder.Append(text, num, i - num);
					num = -1;
				}
				switch (c)
				{
				case '\t':
					builder.Append("\\t");
					break;
				case '\r':
					builder.Append("\\r");
					break;
				case '\n':
					builder.Append("\\n");
					break;
				case '"':
				case '\\':
					builder.Append('\\');
					builder.Append(c);
					break;
				default:
					builder.Append("\\u");
					builder.Append(((int)c).ToString("X4", NumberFormatInfo.InvariantInfo));
					break;
				}
			}
		}
		// Flushes the last open run; for "a\nb", 'a' is written in the loop, then \n, and 'b' is
		// written here.
		if (num != -1)
		{
			builder.Append(text, num, text.Length - num);
		}
		builder.Append('"');
	}

	public override JsonNode this[int index]
	{
		get
		{
			return null;
		}
	}

	public override object ConvertTo(Type type)
	{
		// For a NULL value, a type accepted by TypeInspector.IsValueKind gets a default instance
		// from Activator, such as 0 for int; any other type gets null.
		if (this.valueKind == JsonValue.ValueKind.NULL || this.storedValue == null)
		{
			if (TypeInspector.IsValueKind(type))
			{
				return Activator.CreateInstance(type);
			}
			return null;
		}
		else
		{
			// Any kind converts to string; a BOOLEAN true, for example, becomes "True".
			if (type == typeof(string))
			{
				return Convert.ChangeType(this.storedValue, type);
			}
			if (this.valueKind == JsonValue.ValueKind.BOOLEAN)
			{
				if (type == typeof(bool))
				{
					return Convert.ChangeType(this.storedValue, type);
				}
			}
			else if (this.valueKind == JsonValue.ValueKind.DOUBLE)
			{
				if (type == typeof(double))
				{
					return Convert.ChangeType(this.storedValue, type, CultureSettings.FormatProvider);
				}
				if (type == typeof(float))
				{
					return Convert.ChangeType((double)this.storedValue, type, CultureSettings.FormatProvider);
				}
			}
			else
			{
				if (this.valueKind == JsonValue.ValueKind.LONG)
				{
					if (type == typeof(long))
					{
						return Convert.ChangeType(this.storedValue, type);
					}
					// Converts to other numeric targets, and failures are logged and return null
					// instead of throwing; for example, 300L to byte overflows and yields null.
					try
					{
						return Convert.ChangeType((long)this.storedValue, type);
					}
					catch (Exception ex)
					{
						Debug.Log(ex.Message + "\n" + ex.StackTrace);
						return null;
					}
				}
				if (this.valueKind == JsonValue.ValueKind.STRING)
				{
					// The parse overload that takes the format provider is tried first, and the
					// plain Parse(string) overload is used only when it is absent.
					MethodInfo methodInfo = TypeInspector.FindMethod(type, "Parse", new Type[]
					{
						typeof(string),
						typeof(IFormatProvider)
					});
					if (methodInfo != null)
					{
						return methodInfo.Invoke(null, new object[]
						{
							this.Value,
							CultureSettings.FormatProvider
						});
					}
					methodInfo = TypeInspector.FindMethod(type, "Parse", new Type[]
					{
						typeof(string)
					});
					return methodInfo.Invoke(null, new object[]
					{
						this.Value
					});
				}
			}
			// Reached when a BOOLEAN or DOUBLE value meets an unsupported target type; the
			// exception message carries the type name and the value's JSON text.
			StringBuilder stringBuilder = new StringBuilder();
			this.WriteTo(stringBuilder);
			string fullName = type.FullName;
			string text = "\n";
			StringBuilder stringBuilder2 = stringBuilder;
			throw new InvalidCastException(fullName + text + ((stringBuilder2 != null) ? stringBuilder2.ToString() : null));
		}
	}

	public override IEnumerator<JsonNode> GetEnumerator()
	{
		yield return this;
	}

	public override object ToObject(Type type, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public)
	{
		// The flags argument is ignored, because a scalar needs no member lookup.
		return this.ConvertTo(type);
	}

	public JsonValue.ValueKind Kind
	{
		get
		{
			return this.valueKind;
		}
	}

	public enum ValueKind
	{
		DOUBLE,
		LONG,
		STRING,
		BOOLEAN,
		NULL
	}
}
