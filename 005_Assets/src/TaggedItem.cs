/*
 * Holds an Id and a list of key/value tags, and answers lookup questions against that list. The
 * "any" methods hand each array entry to a private single-tag predicate through Array.Exists,
 * which stops at the first hit. The pair methods instead scan Tags once, testing key and value
 * together. The Read methods filter tags by key, copy the matches into a list and pick one by
 * position, returning string.Empty when too few match. The hash methods and the Id checks work
 * from Id alone, so both Id and Tags must be non-null for those calls.
 */
using System;
using System.Collections.Generic;

public class TaggedItem
{
    /// <summary>
    /// Compared with == (ordinal, case-sensitive) by the Id checks and hashed by GetHashCode; a
    /// null Id makes every hash method throw.
    /// </summary>
    public string Id;
    /// <summary>
    /// May hold several entries with the same key; the Read methods depend on the order of this
    /// list when picking a match.
    /// </summary>
    public List<KeyValueItem> Tags;

    /// <summary>
    /// True only when a single tag carries both the key and one of the values; e.g. tags {a=1,
    /// b=2}, key "a", values {"2"} gives false, because "2" sits under key b.
    /// </summary>
    public bool HasKeyWithAnyValue(string key, string[] values)
    {
        return System.Linq.Enumerable.Any(Tags, tag => tag.Key == key && Array.Exists(values, v => v == tag.Value));
    }

    private bool HasKeyChecked(string key)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Key == key);
    }

    /// <summary>
    /// An empty keys array returns false without reading Tags; otherwise each key costs a full scan
    /// of Tags until one matches.
    /// </summary>
    public bool HasAnyKey(string[] keys)
    {
        return Array.Exists(keys, HasKey);
    }

    public bool HasAnyKeyListed(string[] keys)
    {
        return Array.Exists(keys, HasKey);
    }

    public virtual int ComputeIdHash()
    {
        return Id.GetHashCode();
    }

    /// <summary>
    /// Being params, it can be called with no arguments, which yields false.
    /// </summary>
    public bool HasAnyValueParams(params string[] values)
    {
        return Array.Exists(values, HasValue);
    }

    /// <summary>
    /// Same-reference input returns false, so the result is true only for a distinct instance whose
    /// Id equals this one.
    /// </summary>
    public bool IsOtherWithSameId(TaggedItem other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return false;
        }

        return Id == other.Id;
    }

    public bool HasAnyValue(string[] values)
    {
        return Array.Exists(values, HasValue);
    }

    public bool HasAnyKeyChecked(string[] keys)
    {
        return Array.Exists(keys, HasKeyChecked);
    }

    public bool HasAnyKeyStrict(string[] keys)
    {
        return Array.Exists(keys, HasKeyStrict);
    }

    /// <summary>
    /// Returns the first matching value only when the key occurs at least twice; e.g. {k=x} gives
    /// "" while {k=x, k=y} gives "x", so a single match looks the same as no match.
    /// </summary>
    public string ReadValueIfRepeated(string key)
    {
        List<KeyValueItem> matches = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Tags, tag => tag.Key == key));
        return matches.Count > 1 ? matches[0].Value : string.Empty;
    }

    public virtual int ComputeIdHash2()
    {
        return Id.GetHashCode();
    }

    public bool HasAnyKeyAmong(string[] keys)
    {
        return Array.Exists(keys, HasKeyAmong);
    }

    public bool HasKeyWithAnyValueMatch(string key, string[] values)
    {
        return System.Linq.Enumerable.Any(Tags, tag => tag.Key == key && Array.Exists(values, v => v == tag.Value));
    }

    public bool HasAnyValueAmong(string[] values)
    {
        return Array.Exists(values, HasValueAmong);
    }

    public bool HasKeyValuePair(string key, string value)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Key == key && t.Value == value);
    }

    private bool HasValue(string value)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Value == value);
    }

    public virtual int ComputeIdHash3()
    {
        return Id.GetHashCode();
    }

    /// <summary>
    /// Null gives false and the same instance gives true; otherwise the Id strings are compared, so
    /// two items with null Ids count as equal.
    /// </summary>
    public bool HasSameIdAsOther(TaggedItem other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return Id == other.Id;
    }

    public string ReadRepeatedValue(string key)
    {
        List<KeyValueItem> matches = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Tags, tag => tag.Key == key));
        return matches.Count > 1 ? matches[0].Value : string.Empty;
    }

    public bool HasKeyWithAnyOfValues(string key, string[] values)
    {
        return System.Linq.Enumerable.Any(Tags, tag => tag.Key == key && Array.Exists(values, v => v == tag.Value));
    }

    public bool HasAnyKeyParams(params string[] keys)
    {
        return Array.Exists(keys, HasKeyParams);
    }

    public bool HasAnyValueListed(string[] values)
    {
        return Array.Exists(values, HasValueListed);
    }

    public bool HasAnyValueChecked(string[] values)
    {
        return Array.Exists(values, HasValueChecked);
    }

    public bool HasAnyKeyInSet(string[] keys)
    {
        return Array.Exists(keys, HasKey);
    }

    public bool HasAnyKeyInCollection(string[] keys)
    {
        return Array.Exists(keys, HasKeyInCollection);
    }

    private bool HasValueListed(string value)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Value == value);
    }

    /// <summary>
    /// Returns the first tag's value for the key, or string.Empty when the key is absent, so an
    /// absent key cannot be told apart from a tag whose value is empty.
    /// </summary>
    public string ReadFirstValue(string key)
    {
        List<KeyValueItem> matches = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Tags, tag => tag.Key == key));
        return matches.Count > 0 ? matches[0].Value : string.Empty;
    }

    /// <summary>
    /// Items with equal Ids hash alike whatever their tags; changing Id after the item is stored in
    /// a hash-based collection changes its bucket.
    /// </summary>
    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public bool HasKeyWithAnyValueParams(string key, params string[] values)
    {
        return System.Linq.Enumerable.Any(Tags, tag => tag.Key == key && Array.Exists(values, v => v == tag.Value));
    }

    public string ReadRepeatedValueAlt(string key)
    {
        List<KeyValueItem> matches = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Tags, tag => tag.Key == key));
        return matches.Count > 1 ? matches[0].Value : string.Empty;
    }

    public bool HasKeyWithAnyValueListed(string key, string[] values)
    {
        return System.Linq.Enumerable.Any(Tags, tag => tag.Key == key && Array.Exists(values, v => v == tag.Value));
    }

    private bool HasKeyParams(string key)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Key == key);
    }

    /// <summary>
    /// Shared key predicate, passed as a method group to Array.Exists by several of the public
    /// any-key methods.
    /// </summary>
    private bool HasKey(string key)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Key == key);
    }

    public string ReadRepeatedValueB(string key)
    {
        List<KeyValueItem> matches = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Tags, tag => tag.Key == key));
        return matches.Count > 1 ? matches[0].Value : string.Empty;
    }

    public bool HasAnyValueSet(string[] values)
    {
        return Array.Exists(values, HasValueListed);
    }

    public bool HasKeyValuePairB(string key, string value)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Key == key && t.Value == value);
    }

    public bool HasKeyValuePairC(string key, string value)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Key == key && t.Value == value);
    }

    public virtual int ComputeIdHash4()
    {
        return Id.GetHashCode();
    }

    private bool HasValueAmong(string value)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Value == value);
    }

    public bool HasAnyValueInSet(string[] values)
    {
        return Array.Exists(values, HasValueAmong);
    }

    public virtual int ComputeIdHash5()
    {
        return Id.GetHashCode();
    }

    public bool HasAnyKeyInArray(string[] keys)
    {
        return Array.Exists(keys, HasKeyAmong);
    }

    private bool HasKeyInCollection(string key)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Key == key);
    }

    public virtual int ComputeIdHash6()
    {
        return Id.GetHashCode();
    }

    /// <summary>
    /// Picks the match at index 1; e.g. {k=x, k=y, k=z} gives "y", and fewer than two matches give
    /// "".
    /// </summary>
    public string ReadSecondValue(string key)
    {
        List<KeyValueItem> matches = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Tags, tag => tag.Key == key));
        return matches.Count > 1 ? matches[1].Value : string.Empty;
    }

    public bool HasKeyValuePairD(string key, string value)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Key == key && t.Value == value);
    }

    public bool HasAnyKeyInValues(string[] keys)
    {
        return Array.Exists(keys, HasKey);
    }

    public string ReadFirstValueAlt(string key)
    {
        List<KeyValueItem> matches = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(Tags, tag => tag.Key == key));
        return matches.Count > 0 ? matches[0].Value : string.Empty;
    }

    /// <summary>
    /// Same rules as HasSameIdAsOther: null is false, the same reference is true, and otherwise the
    /// Id strings decide.
    /// </summary>
    public bool IsSameIdOrEqual(TaggedItem other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return Id == other.Id;
    }

    private bool HasValueChecked(string value)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Value == value);
    }

    private bool HasKeyAmong(string key)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Key == key);
    }

    private bool HasKeyStrict(string key)
    {
        return System.Linq.Enumerable.Any(Tags, t => t.Key == key);
    }

    public bool IsSameIdOrEqualB(TaggedItem other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return Id == other.Id;
    }

    public virtual int ComputeIdHash7()
    {
        return Id.GetHashCode();
    }
}
