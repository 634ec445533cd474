// Stand-in for the Online Maps core's reflection helper (absent from the repository), under the names its callers
// use (some are the obfuscated names the scripts kept).
using System;
using System.Collections.Generic;
using System.Reflection;

public static class EnumHelper
{
    public static string EnumToName(object value) { return value == null ? null : Enum.GetName(value.GetType(), value); }
    public static bool IsValueType(Type type) { return type.IsValueType; }
    public static IEnumerable<MemberInfo> GetMembers(Type type, BindingFlags flags) { return type.GetMembers(flags); }
    public static MethodInfo GetMethod(Type type, string name, Type[] types) { return type.GetMethod(name, types); }

    /// <summary>Members of a type (fields and properties are used).</summary>
    public static IEnumerable<MemberInfo> FDGFGHHAIOE(Type type, BindingFlags flags) { return type.GetMembers(flags); }
    /// <summary>Whether the type is generic (a generic collection).</summary>
    public static bool OIDCGNFFDMF(Type type) { return type.IsGenericType; }
    /// <summary>The generic arguments of a type.</summary>
    public static Type[] ILHJNKMIECJ(Type type) { return type.GetGenericArguments(); }
    /// <summary>A public method of a type by name.</summary>
    public static MethodInfo IJAMIMHLKGB(Type type, string name) { return type.GetMethod(name); }
    /// <summary>A public field of a type by name.</summary>
    public static FieldInfo MBLACJMILHD(Type type, string name) { return type.GetField(name); }
    /// <summary>Whether the type is a value type.</summary>
    public static bool ELBKPOPMAHF(Type type) { return type.IsValueType; }
}
