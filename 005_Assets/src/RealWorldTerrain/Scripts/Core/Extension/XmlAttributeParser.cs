/*
 * Reads an XML attribute and turns its text into T by calling the target type's static Parse
 * method through reflection.
 */
using System;
using System.Reflection;
using System.Xml;
using UnityEngine;

public static class XmlAttributeParser
{
	public static T ReadAttribute<T>(XmlNode node, string attributeName)
	{
		XmlAttribute xmlAttribute = node.Attributes[attributeName];
		// A missing attribute and an empty value both give default(T), so null for reference and
		// nullable types.
		if (xmlAttribute == null)
		{
			return default(T);
		}
		string value = xmlAttribute.Value;
		if (string.IsNullOrEmpty(value))
		{
			return default(T);
		}
		Type typeFromHandle = typeof(T);
		if (typeFromHandle == typeof(string))
		{
			return (T)((object)Convert.ChangeType(value, typeFromHandle));
		}
		T result = default(T);
		PropertyInfo[] properties = typeFromHandle.GetProperties();
		Type left = typeFromHandle;
		// Treats a type whose first property is HasValue as a Nullable and parses its underlying
		// Value type instead.
		if (properties.Length == 2 && string.Equals(properties[0].Name, "HasValue", StringComparison.InvariantCultureIgnoreCase))
		{
			left = properties[1].PropertyType;
		}
		try
		{
			// Prefers the culture-aware overload so numbers are read with
			// CultureSettings.FormatProvider.
			MethodInfo method = left.GetMethod("Parse", new Type[]
			{
				typeof(string),
				typeof(IFormatProvider)
			});
			if (method != null)
			{
				result = (T)((object)method.Invoke(null, new object[]
				{
					value,
					CultureSettings.FormatProvider
				}));
			}
			else
			{
				// If the type has neither overload, this lookup returns null and the Invoke call
				// throws.
				MethodInfo method2 = left.GetMethod("Parse", new Type[]
				{
					typeof(string)
				});
				result = (T)((object)method2.Invoke(null, new object[]
				{
					value
				}));
			}
		}
		catch (Exception ex)
		{
			// The error is logged and then rethrown, so callers still see the failure.
			Debug.Log(ex.Message + "\n" + ex.StackTrace);
			throw;
		}
		return result;
	}
}
