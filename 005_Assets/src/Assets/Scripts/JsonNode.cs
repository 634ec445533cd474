/*
 * Defines the abstract node type of a JSON tree. Subclasses supply lookup by path or index,
 * serialization, conversion to CLR types and enumeration. The base builds its typed helpers on top
 * of those. Get and GetValue go through the string indexer, Get<T>() and ConvertTo<T> go through
 * the Type-based ConvertTo, and ToString goes through WriteTo.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
public abstract class JsonNode : IEnumerable<JsonNode>
{
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

    public virtual IEnumerator<JsonNode> GetEnumerator() { return null; }

    public abstract object ToObject(Type type, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance);
    /// <summary>
    /// use / To get subelements.
    /// </summary>
    public abstract JsonNode this[string path] { get; }

    public T GetValue<T>(string path)
    {
        JsonNode element = this[path];
        // A path that resolves to no node gives default(T), for example 0 for int or null for a
        // reference type, rather than an exception.
        return element != null ? element.ConvertTo<T>() : default(T);
    }

    /// <summary>
    /// Obtain List by index.
    /// </summary>
    public abstract JsonNode this[int index] { get; }

    public abstract void WriteTo(StringBuilder builder);
    /// <summary>
    /// Search all elements of the specified path under the current path.
    /// </summary>
    public abstract JsonNode Select(string path);

    public abstract object ConvertTo(Type type);
    public virtual JsonNode Append2(object value)
    {
        // Only the object node overrides this, so calling it on any other node kind always throws.
        throw new Exception("AppendObject is only allowed for RealWorldTerrainJsonObject.");
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        // Text is produced by the same WriteTo used for nested serialization, so ToString matches
        // what a parent writes for this node.
        WriteTo(builder);
        return builder.ToString();
    }

    public virtual T ConvertTo<T>()
    {
        // The cast is checked at run time, so a conversion result that is not a T raises
        // InvalidCastException.
        return (T)ConvertTo(typeof(T));
    }

    /// <summary>
    /// use / To get subelements.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="Path"></param>
    /// <returns></returns>
    public T Get<T>(string Path)
    {
        return GetValue<T>(Path);
    }
    public T Get<T>()
    {
        return ConvertTo<T>();
    }

    public T ToObject<T>(BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
    {
        return (T)ToObject(typeof(T), flags);
    }
}
