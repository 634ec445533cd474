// Stand-in for the Online Maps core's reflection helper (absent from the repository), under the names its callers
// use.
using System;
using System.Collections.Generic;
using System.Reflection;

public static class EnumHelper
{
    public static string EnumToName(object value) { return value == null ? null : Enum.GetName(value.GetType(), value); }
    public static bool IsValueType(Type type) { return type.IsValueType; }
    public static IEnumerable<MemberInfo> GetMembers(Type type, BindingFlags flags) { return type.GetMembers(flags); }
    public static MethodInfo GetMethod(Type type, string name, Type[] types) { return type.GetMethod(name, types); }

    /// <summary>Whether the type is generic (a generic collection).</summary>
    public static bool IsGenericType(Type type) { return type.IsGenericType; }
    /// <summary>The generic arguments of a type.</summary>
    public static Type[] GetGenericArguments(Type type) { return type.GetGenericArguments(); }
    /// <summary>A public method of a type by name.</summary>
    public static MethodInfo GetMethod(Type type, string name) { return type.GetMethod(name); }
    /// <summary>A public field of a type by name.</summary>
    public static FieldInfo GetField(Type type, string name) { return type.GetField(name); }
}
