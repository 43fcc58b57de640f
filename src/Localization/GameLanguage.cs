/*
 * Finds, at most once per process, a string or enum member in the game's Assembly-CSharp assembly
 * that looks like the selected language, then reads its current value as text on every call.
 * Search scans only types whose names mention "Locali" or "Language". It scores their static
 * members and, when the type exposes a self-typed singleton, their instance members too. The best
 * scorer is cached in the static fields. Read depends on that cache and returns null when nothing
 * was found or reading throws.
 */
using System;
using System.Reflection;
using RenteVik.DirectConnect.Common;

namespace RenteVik.DirectConnect.Localization;

/// <summary>
/// Reads the game's selected language reflectively.
///
/// The owning type, its singleton and the member are not known in advance, so they are
/// discovered by type name and member name.
/// </summary>
internal static class GameLanguage
{
    /// <summary>
    /// Names tried in this order by FindSingleton when looking for a static member that holds the
    /// type's own instance.
    /// </summary>
    private static readonly string[] SingletonNames = { "instance", "Instance", "singleton", "Singleton", "I" };

    /// <summary>
    /// DeclaredOnly keeps members inherited from base types out of the search.
    /// </summary>
    private const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>
    /// Set before scanning, so a search that finds nothing is not repeated on later reads.
    /// </summary>
    private static bool _searched;
    private static MemberInfo? _member;
    private static Type? _owner;
    private static string? _singletonName;

    /// <summary>The raw value, e.g. "English" or "PortugueseBrazil"; null when not found.</summary>
    public static string? Read()
    {
        if (!_searched) Search();
        if (_member == null) return null;

        try
        {
            // The singleton is fetched on every read rather than cached. When it is currently
            // null, the read returns null instead of failing.
            object? owner = _singletonName == null ? null : Reflect.GetStatic(_owner!, _singletonName);
            if (_singletonName != null && owner == null) return null;

            // Enum values become their names through ToString, which gives raw values such as
            // "PortugueseBrazil".
            object? value = _member is PropertyInfo p ? p.GetValue(owner) : ((FieldInfo)_member).GetValue(owner);
            return value?.ToString();
        }
        catch
        {
            return null;
        }
    }

    private static void Search()
    {
        _searched = true;
        // A member must score above zero to win, so one named "defaultLanguage" (score -1) is
        // never chosen.
        int best = 0;

        foreach (Type type in Reflect.AllTypes())
        {
            // Restricts the scan to the game's own script assembly, so plugin and engine types are
            // skipped.
            if (type.Assembly.GetName().Name != "Assembly-CSharp") continue;
            if (type.Name.IndexOf("Locali", StringComparison.OrdinalIgnoreCase) < 0 &&
                type.Name.IndexOf("Language", StringComparison.OrdinalIgnoreCase) < 0) continue;

            // Static properties, then static fields, then instance members; with equal scores the
            // earliest one considered wins.
            Consider(type, type.GetProperties(Static), null, ref best);
            Consider(type, type.GetFields(Static), null, ref best);

            string? singleton = FindSingleton(type);
            if (singleton != null)
            {
                Consider(type, type.GetProperties(Instance), singleton, ref best);
                Consider(type, type.GetFields(Instance), singleton, ref best);
            }
        }

        Plugin.Logger.LogInfo(_member != null
            ? $"Game language read from {_owner!.FullName}{(_singletonName != null ? "." + _singletonName : "")}.{_member.Name}"
            : "Game language setting not found - using the system language (set General.Language in the config to override).");
    }

    private static void Consider(Type owner, MemberInfo[] members, string? singleton, ref int bestScore)
    {
        foreach (MemberInfo member in members)
        {
            Type? type = member is PropertyInfo property ? property.PropertyType : (member as FieldInfo)?.FieldType;
            if (type == null || (type != typeof(string) && !type.IsEnum)) continue;

            string name = member.Name.ToLowerInvariant();
            if (!name.Contains("lang") && !name.Contains("locale")) continue;

            // Prefer the *selected* language over defaults or fallbacks.
            int score = 1;
            // Worked scores: "currentLanguage" gives 3, "language" gives 1 and "systemLocale"
            // gives -1.
            if (name.Contains("current") || name.Contains("selected") || name.Contains("active")) score += 2;
            if (name.Contains("default") || name.Contains("fallback") || name.Contains("system") || name.Contains("source")) score -= 2;

            // The comparison is strict, so a later member with the same score never replaces the
            // earlier one.
            if (score <= bestScore) continue;
            bestScore = score;
            _member = member;
            _owner = owner;
            _singletonName = singleton;
        }
    }

    private static string? FindSingleton(Type t)
    {
        const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        foreach (string name in SingletonNames)
        {
            PropertyInfo? p = t.GetProperty(name, flags);
            // The member's type must be this type or a base of it, so the member can hold the
            // type's own instance.
            if (p != null && t.IsAssignableFrom(p.PropertyType)) return name;
            FieldInfo? f = t.GetField(name, flags);
            if (f != null && t.IsAssignableFrom(f.FieldType)) return name;
        }
        return null;
    }
}
