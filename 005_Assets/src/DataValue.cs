/*
 * DataValue is a JSON leaf node that holds one scalar, tagged as null, string, double, long or
 * boolean. The Value setter normalizes what it gets: float widens to double; int, short and byte
 * widen to long; other types are rejected. GetValue converts the stored scalar to a requested
 * type, and ConvertValue, ConvertTo and ConvertAs all pass straight to it. AppendTo writes JSON
 * text, with AppendQuoted escaping strings, while child lookups return null and enumeration yields
 * the node itself.
 */
using System;

using System.Collections;

using System.Collections.Generic;

using System.Globalization;

using System.Reflection;

using System.Text;

using UnityEngine;

public class DataValue : JsonNode2
{
	public enum ValueKind
	{
		DOUBLE,
		LONG,
		STRING,
		BOOLEAN,
		NULL
	}

	/// <summary>
	/// The text methods and GetValue cast _value according to this kind, so the two must agree.
	/// </summary>
	private ValueKind _kind;

	private object _value;

	public override JsonNode2 this[int index] => null;

	public override JsonNode2 this[string key] => null;

	public object Value
	{
		get
		{
			return _value;
		}
		set
		{
			// DBNull also counts as null, but _value keeps the DBNull instance, which is why
			// GetValue checks both _kind and _value.
			if (value == null || value is DBNull)
			{
				_kind = ValueKind.NULL;
				_value = value;
			}
			else if (value is string)
			{
				_kind = ValueKind.STRING;
				_value = value;
			}
			else if (value is double)
			{
				_kind = ValueKind.DOUBLE;
				_value = (double)value;
			}
			else if (value is float)
			{
				_kind = ValueKind.DOUBLE;
				_value = (double)(float)value;
			}
			else if (value is bool)
			{
				_kind = ValueKind.BOOLEAN;
				_value = value;
			}
			else if (value is long)
			{
				_kind = ValueKind.LONG;
				_value = value;
			}
			else
			{
				// Smaller integers are stored widened, so an int 5 becomes 5L; any other type,
				// such as decimal or char, throws.
				if (!(value is int || value is short || value is byte))
				{
					throw new Exception("Unknown type of value.");
				}
				_kind = ValueKind.LONG;
				_value = Convert.ChangeType(value, typeof(long));
			}
		}
	}

	public ValueKind Kind => _kind;

	public DataValue(object value)
	{
		this.Value = value;
	}

	/// <summary>
	/// Skips the setter's normalization, so the caller must pass a value whose runtime type matches
	/// kind, or later casts by kind fail.
	/// </summary>
	public DataValue(object value, ValueKind kind)
	{
		_value = value;
		_kind = kind;
	}

	public ValueKind GetKind()
	{
		return _kind;
	}

	public override object GetValue(Type type)
	{
		// A null value yields the type's default for value types, for example 0 for int, and null
		// for reference types.
		if (_kind == ValueKind.NULL || _value == null)
		{
			if (EnumHelper.IsValueType(type))
			{
				return Activator.CreateInstance(type);
			}
			return null;
		}
		// The string target is tested before kind, so a value of any kind can be read back as
		// text.
		if (type == typeof(string))
		{
			return Convert.ChangeType(_value, type);
		}
		if (_kind == ValueKind.BOOLEAN)
		{
			if (type == typeof(bool))
			{
				return Convert.ChangeType(_value, type);
			}
		}
		else if (_kind == ValueKind.DOUBLE)
		{
			if (type == typeof(double))
			{
				return Convert.ChangeType(_value, type, MapGeometry.InvariantNumberFormat);
			}
			// Narrows the stored double to float through Convert.ChangeType.
			if (type == typeof(float))
			{
				return Convert.ChangeType((double)_value, type, MapGeometry.InvariantNumberFormat);
			}
		}
		else
		{
			if (_kind == ValueKind.LONG)
			{
				if (type == typeof(long))
				{
					return Convert.ChangeType(_value, type);
				}
				// Other integer targets go through Convert.ChangeType; for example, 300L to byte
				// overflows, the exception is logged and null is returned.
				try
				{
					return Convert.ChangeType((long)_value, type);
				}
				catch (Exception ex)
				{
					Debug.Log($"{ex.Message}\n{ex.StackTrace}");
					return null;
				}
			}
			// Prefers a static Parse(string, IFormatProvider) on the target type with invariant
			// number format, then falls back to Parse(string).
			if (_kind == ValueKind.STRING)
			{
				MethodInfo methodInfo = EnumHelper.GetMethod(type, "Parse", new Type[2] { typeof(string), typeof(IFormatProvider) });
				if (methodInfo != null)
				{
					return methodInfo.Invoke(null, new object[2] { Value, MapGeometry.InvariantNumberFormat });
				}
				methodInfo = EnumHelper.GetMethod(type, "Parse", new Type[1] { typeof(string) });
				return methodInfo.Invoke(null, new object[1] { Value });
			}
		}
		// Reached when a boolean or double meets a target type it has no branch for; the message
		// carries the type name and the value's JSON text.
		StringBuilder stringBuilder = new StringBuilder();
		AppendTo(stringBuilder);
		throw new InvalidCastException(type.FullName + "\n" + ((stringBuilder != null) ? stringBuilder.ToString() : null));
	}

	public virtual object ConvertValue(Type type)
	{
		return GetValue(type);
	}

	public override object ConvertTo(Type type)
	{
		return GetValue(type);
	}

	public virtual object ConvertAs(Type type)
	{
		return GetValue(type);
	}

	public virtual string ToCurrentText()
	{
		if (GetKind() == ValueKind.DOUBLE)
		{
			return ((double)GetStoredValue()).ToString(MapGeometry.InvariantCulture);
		}
		return GetRawValue().ToString();
	}

	public virtual string ToInvariantText()
	{
		if (GetKind() == ValueKind.DOUBLE)
		{
			return ((double)GetRawValue()).ToString(MapGeometry.InvariantCulture);
		}
		return Value.ToString();
	}

	public virtual string ToInvariantLabel()
	{
		if (Kind == ValueKind.DOUBLE)
		{
			return ((double)GetBackingValue()).ToString(MapGeometry.InvariantCulture);
		}
		return GetStoredValue().ToString();
	}

	public override void AppendTo(StringBuilder builder)
	{
		if (_kind == ValueKind.STRING)
		{
			AppendQuoted(builder);
		}
		else if (_kind == ValueKind.NULL)
		{
			builder.Append("null");
		}
		else if (_kind == ValueKind.BOOLEAN)
		{
			// Written lowercase as JSON requires, since bool.ToString gives "True".
			builder.Append(((bool)_value) ? "true" : "false");
		}
		else if (_kind == ValueKind.DOUBLE)
		{
			// Invariant culture keeps '.' as the decimal separator whatever the current culture
			// is.
			builder.Append(((double)Value).ToString(MapGeometry.InvariantCulture));
		}
		else
		{
			builder.Append(Value);
		}
	}

	private void AppendQuoted(StringBuilder builder)
	{
		builder.Append('"');
		string text = Value as string;
		// num marks the start of a run of plain printable ASCII that is copied with a single
		// Append; -1 means no run is open.
		int num = -1;
		int i = 0;
		for (int length = text.Length; i < length; i++)
		{
			char c = text[i];
			if (c >= ' ' && c < '\u0080' && c != '"' && c != '\\')
			{
				if (num == -1)
				{
					num = i;
				}
				continue;
			}
			// The open run is flushed before an escape, so characters keep their order.
			if (num != -1)
			{
				builder.Append(text, num, i - num);
				num = -1;
			}
			switch (c)
			{
			case '\t':
				builder.Append("\\t");
				continue;
			case '\r':
				builder.Append("\\r");
				continue;
			case '\n':
				builder.Append("\\n");
				continue;
			case '"':
			case '\\':
				builder.Append('\\');
				builder.Append(c);
				continue;
			}
			builder.Append("\\u");
			builder.Append(((int)c).ToString("X4", NumberFormatInfo.InvariantInfo));
		}
		// Flushes a run that reaches the end of the string.
		if (num != -1)
		{
			builder.Append(text, num, text.Length - num);
		}
		builder.Append('"');
	}

	public virtual JsonNode2 GetNamedChild(string key)
	{
		return null;
	}

	public override JsonNode2 SelectNodes(string key)
	{
		return null;
	}

	public virtual JsonNode2 FindKey(string key)
	{
		return null;
	}

	public virtual JsonNode2 LookupChild(string key)
	{
		return null;
	}

	public virtual JsonNode2 GetMember(string key)
	{
		return null;
	}

	/// <summary>
	/// A leaf enumerates as a single item, the node itself.
	/// </summary>
	public override IEnumerator<JsonNode2> GetEnumerator()
	{
		yield return this;
	}

	public virtual IEnumerator<JsonNode2> CreateEnumerator()
	{
		yield return this;
	}

	public virtual JsonNode2 GetItem(int index)
	{
		return null;
	}

	public object GetBackingValue()
	{
		return _value;
	}

	public object GetRawValue()
	{
		return _value;
	}

	public object GetStoredValue()
	{
		return _value;
	}

	/// <summary>
	/// Unlike AppendTo, strings come back here without quotes or escaping.
	/// </summary>
	public override string ToString()
	{
		if (Kind == ValueKind.NULL)
		{
			return "null";
		}
		if (Kind == ValueKind.DOUBLE)
		{
			return ((double)Value).ToString(MapGeometry.InvariantCulture);
		}
		return Value.ToString();
	}

	public static string FormatNodeText(DataValue node)
	{
		return node.ToString();
	}

	public static string FormatItemText(DataValue node)
	{
		return node.ToString();
	}

	public static string FormatValueText(DataValue node)
	{
		return node.ToString();
	}
}
