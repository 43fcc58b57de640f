/*
 * Chooses the Join IP panel strings from language candidates in priority order. The configured
 * value comes first unless it is blank or "auto", then the game's setting, then the system
 * language. The first candidate that normalizes to a key with a translation table wins. Current
 * starts as English and is reassigned on every Refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenteVik.DirectConnect.Localization;

/// <summary>
/// The strings of the Join IP panel, chosen from the configured, the game's or the system language.
/// English is the fallback.
/// </summary>
internal static class Loc
{
    /// <summary>
    /// Last chosen key, kept only so a language change is logged once rather than on every refresh.
    /// </summary>
    private static string? _currentCode;

    /// <summary>Re-reads the language. Cheap; called each time the panel fills.</summary>
    public static void Refresh()
    {
        foreach ((string source, string? raw) in Candidates())
        {
            string? code = LanguageCodes.Normalize(raw);
            // A candidate that is unknown or has no table falls through to the next one.
            if (code == null || !Translations.TryGet(code, out LocStrings s)) continue;

            Current = s;
            // Current is still reassigned when the key is unchanged; only the log line is skipped.
            if (code == _currentCode) return;
            _currentCode = code;

            Plugin.Logger.LogInfo($"Language: '{raw}' (from {source}) -> '{code}'.");
            return;
        }

        // Reached only when even the system candidate has no table.
        Current = English();
    }

    /// <summary>
    /// Lazily evaluated, so the game setting is read only when the configured value produced no
    /// usable key.
    /// </summary>
    private static IEnumerable<(string source, string? value)> Candidates()
    {
        string config = Plugin.Language.Value;
        if (!string.IsNullOrWhiteSpace(config) && !config.Equals("auto", StringComparison.OrdinalIgnoreCase))
            yield return ("config", config);

        string? game = GameLanguage.Read();
        if (game != null) yield return ("game", game);

        yield return ("system", LanguageCodes.FromSystemLanguage(Application.systemLanguage));
    }

    private static LocStrings English()
    {
        // If "en" had no table, s would stay null.
        Translations.TryGet("en", out LocStrings s);
        return s;
    }

    public static LocStrings Current { get; private set; } = English();
}

/// <summary>
/// One immutable set of the seven panel strings for a single language.
/// </summary>
internal sealed class LocStrings
{
    public readonly string Heading;
    public readonly string AddressPlaceholder;
    public readonly string PasswordPlaceholder;
    public readonly string Button;
    public readonly string InvalidAddress;
    public readonly string PasswordRequired;
    public readonly string HostNotFound;

    public LocStrings(string heading, string addressPlaceholder, string passwordPlaceholder,
                      string button, string invalidAddress, string passwordRequired, string hostNotFound)
    {
        Heading = heading;
        AddressPlaceholder = addressPlaceholder;
        PasswordPlaceholder = passwordPlaceholder;
        Button = button;
        InvalidAddress = invalidAddress;
        PasswordRequired = passwordRequired;
        HostNotFound = hostNotFound;
    }
}
