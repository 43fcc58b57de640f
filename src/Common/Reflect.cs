using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace RenteVik.DirectConnect.Common;

/// <summary>
/// Reaches types and members by name, for the game's and its libraries' code that the mod does not reference
/// directly. Unknown types, members or null targets give null (or do nothing), so calls can be chained.
/// </summary>
internal static class Reflect
{
    private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    private const BindingFlags StaticMembers = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static Type? FindType(string fullName) =>
        AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t != null);

    public static Type? FindTypeByName(string name) => AllTypes().FirstOrDefault(t => t.Name == name);

    /// <summary>Every type of every loaded assembly; an assembly that fails to load some types still gives the rest.</summary>
    public static IEnumerable<Type> AllTypes()
    {
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type?[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                types = exception.Types;
            }

            foreach (Type? type in types)
            {
                if (type != null) yield return type;
            }
        }
    }

    public static object? Get(object? target, string member) => target == null ? null : Read(target.GetType(), target, member, InstanceMembers);

    public static void Set(object? target, string member, object? value)
    {
        if (target != null) Write(target.GetType(), target, member, value, InstanceMembers);
    }

    public static object? GetStatic(Type? type, string member) => type == null ? null : Read(type, null, member, StaticMembers);

    public static void SetStatic(Type? type, string member, object? value)
    {
        if (type != null) Write(type, null, member, value, StaticMembers);
    }

    public static bool StaticBool(Type? type, string member) => GetStatic(type, member) is true;

    public static double? Number(object? value) =>
        value is byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal
            ? Convert.ToDouble(value, CultureInfo.InvariantCulture)
            : null;

    /// <summary>
    /// The items of a list or the values of a dictionary. IL2CPP collections are not <see cref="IEnumerable"/>,
    /// so their GetEnumerator, MoveNext and Current are reached by name.
    /// </summary>
    public static IEnumerable<object> Iterate(object? collection)
    {
        IEnumerable<object?> items = collection switch
        {
            null => Enumerable.Empty<object>(),
            IDictionary dictionary => dictionary.Values.Cast<object?>(),
            IEnumerable enumerable => enumerable.Cast<object?>(),
            _ => IterateByName(collection),
        };

        foreach (object? item in items)
        {
            if (item != null) yield return item;
        }
    }

    public static Type? Mirror(string name) => FindType("Mirror." + name) ?? FindType("Il2CppMirror." + name);

    /// <summary>
    /// An IL2CPP object read from a field of a base type comes wrapped as that type; this returns it as the class
    /// that its IL2CPP type names. Anything else comes back unchanged.
    /// </summary>
    public static object? CastToRuntimeType(object? obj)
    {
        if (obj is not Il2CppObjectBase wrapped) return obj;

        string name = wrapped.GetIl2CppType().FullName ?? string.Empty;
        Type? type = FindType(name) ?? FindType("Il2Cpp" + name);
        if (type == null || type.IsInstanceOfType(obj)) return obj;

        return typeof(Il2CppObjectBase).GetMethod(nameof(Il2CppObjectBase.TryCast))!.MakeGenericMethod(type).Invoke(obj, null) ?? obj;
    }

    private static IEnumerable<object?> IterateByName(object collection)
    {
        object? enumerator = collection.GetType().GetMethod("GetEnumerator", Type.EmptyTypes)?.Invoke(collection, null);
        MethodInfo? moveNext = enumerator?.GetType().GetMethod("MoveNext", Type.EmptyTypes);
        if (moveNext == null) yield break;

        while (moveNext.Invoke(enumerator, null) is true)
        {
            object? current = Get(enumerator, "Current");
            // A dictionary's enumerator gives key/value pairs.
            yield return current != null && current.GetType().Name.StartsWith("KeyValuePair", StringComparison.Ordinal) ? Get(current, "Value") : current;
        }
    }

    private static MemberInfo? Member(Type? type, string name, BindingFlags flags)
    {
        for (; type != null; type = type.BaseType)
        {
            MemberInfo? member = (MemberInfo?)type.GetField(name, flags) ?? type.GetProperty(name, flags);
            if (member != null) return member;
        }

        return null;
    }

    private static object? Read(Type type, object? target, string name, BindingFlags flags) => Member(type, name, flags) switch
    {
        FieldInfo field => field.GetValue(target),
        PropertyInfo { CanRead: true } property => property.GetValue(target),
        _ => null,
    };

    private static void Write(Type type, object? target, string name, object? value, BindingFlags flags)
    {
        switch (Member(type, name, flags))
        {
            case FieldInfo field:
                field.SetValue(target, ConvertTo(value, field.FieldType));
                break;
            case PropertyInfo { CanWrite: true } property:
                property.SetValue(target, ConvertTo(value, property.PropertyType));
                break;
        }
    }

    private static object? ConvertTo(object? value, Type type) =>
        value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
}
