/*
 * Static wrappers over System.Reflection for querying types and their members, plus an
 * anonymous-type check built from two of them. The field and member listings default to public
 * instance and static members. FindMember reduces several overloads to the first one, or null.
 * Apart from IsAnonymousType, no method here checks for a null type before using it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public static class TypeInspector
{
    /// <summary>
    /// NonPublic is left out, so private fields and members are listed only when the caller passes
    /// its own flags.
    /// </summary>
    private const BindingFlags DefaultFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;

    /// <summary>
    /// All the tests must hold: the type is generic, its name contains "AnonymousType" or
    /// "AnonType", and its name starts with "&lt;&gt;" or "VB$"; a non-generic type with such a
    /// name gives false.
    /// </summary>
    public static bool IsAnonymousType(Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException("type");
        }

        if (IsGenericType(type) && (type.Name.Contains("AnonymousType") || type.Name.Contains("AnonType")) && (type.Name.StartsWith("<>") || type.Name.StartsWith("VB$")) && (GetTypeAttributes(type) & TypeAttributes.NotPublic) == TypeAttributes.NotPublic)
        {
            return true;
        }

        return false;
    }

    public static TypeAttributes GetTypeAttributes(Type type)
    {
        return type.Attributes;
    }

    public static IEnumerable<FieldInfo> GetFieldInfos(Type type, BindingFlags flags = DefaultFlags)
    {
        return type.GetFields(flags);
    }

    public static Type[] GetTypeArguments(Type type)
    {
        return type.GetGenericArguments();
    }

    public static MemberInfo FindMember(Type type, string name)
    {
        // GetMember can return several overloads under one name; only the first is kept, and null
        // comes back when there is no match.
        MemberInfo[] members = type.GetMember(name);
        return members.Length != 0 ? members[0] : null;
    }

    public static IEnumerable<MemberInfo> GetMemberInfos(Type type, BindingFlags flags = DefaultFlags)
    {
        return type.GetMembers(flags);
    }

    public static MemberTypes GetMemberKind(MemberInfo member)
    {
        return member.MemberType;
    }

    public static MethodInfo FindMethod(Type type, string name)
    {
        // With only a name, GetMethod throws AmbiguousMatchException for overloaded methods; the
        // overload taking parameter types selects a single one.
        return type.GetMethod(name);
    }

    public static MethodInfo FindMethod(Type type, string name, Type[] parameterTypes)
    {
        return type.GetMethod(name, parameterTypes);
    }

    public static PropertyInfo[] GetPropertyInfos(Type type)
    {
        return type.GetProperties();
    }

    public static bool IsReferenceClass(Type type)
    {
        return type.IsClass;
    }

    public static bool IsGenericType(Type type)
    {
        return type.IsGenericType;
    }

    public static bool IsValueKind(Type type)
    {
        return type.IsValueType;
    }
}
