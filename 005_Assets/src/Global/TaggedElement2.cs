/*
 * Base for elements that carry an Id and a list of key/value tags: it parses decimal text for
 * subclasses, compares and hashes by Id, and answers tag lookups, treating a null tag list, as
 * Reset leaves it, as having no tags.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
public abstract partial class TaggedElement2
{
	public string Id;

	public List<Tag> Tags;

	/// <summary>
	/// Builds all digits into one integer and multiplies the divisor by ten for each digit after
	/// the point; a minus sign anywhere negates, so "-12.5" gives 125 / 10, negated to -12.5.
	/// </summary>
	protected static double ParseDouble(string text)
	{
		long num = 0L;
		bool flag = false;
		bool flag2 = false;
		long num2 = 1L; for (int i = 0; i < text.Length; i++) { char c = text[i];
			if (c == '.')
			{
				flag = true;
			}
			else if (c == '-')
			{
				flag2 = true;
			}
			else
			{
				num *= 10L;
				num += (long)(c - 48);
				if (flag)
				{
					num2 *= 10L;
				}
			}
		}
		if (flag2)
		{
			num = -num;
		}
		return (double)num / (double)num2;
	}

	public virtual void Reset()
	{
		this.Tags = null;
	}

	public bool Equals(TaggedElement2 other)
	{

		if (other == null)
		{
			return false;
		}
		if (this == other)
		{
			return true;
		}
		// Distinct instances count as equal when their Ids match, in line with GetHashCode.
		return this.Id == other.Id;
	}

	public override int GetHashCode()
	{
		return this.Id.GetHashCode();
	}

	public string GetTagValue(string key)
	{
		if (this.Tags == null)
		{
			return null;
		}
		// A linear scan, so if keys repeat, the first matching tag wins.
		for (int i = 0; i < this.Tags.Count; i++)
		{
			Tag tag = this.Tags[i];
			if (tag.Key == key)
			{
				return tag.Value;
			}
		}
		return null;
	}

	public bool HasTag(string key, string value)
	{
		if (this.Tags == null)
		{
			return false;
		}
		return this.Tags.Any((Tag t) => t.Key == key && t.Value == value);
	}

	public bool HasAnyKey(params string[] keys)
	{
		if (this.Tags == null)
		{
			return false;
		}
		int num = keys.Length;
		for (int i = 0; i < this.Tags.Count; i++)
		{
			Tag tag = this.Tags[i];
			for (int j = 0; j < num; j++)
			{
				if (keys[j] == tag.Key)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool HasAnyValue(params string[] values)
	{
		if (this.Tags == null)
		{
			return false;
		}
		return values.Any(
			(string value) => {
				return Tags.Any((Tag t) => t.Value == value);
			}
		);
	}

	public bool HasTagWithAnyValue(string key, params string[] values)
	{
		if (this.Tags == null)
		{
			return false;
		}
		return this.Tags.Any((Tag t) => t.Key == key && values.Any((string v) => v == t.Value));
	}
}
