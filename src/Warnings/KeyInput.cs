/*
 * Answers whether a named key went down this frame. The first call looks up the reflection handles
 * once. Each call then tries the legacy Input.GetKeyDown with the name parsed as a KeyCode, and
 * after that the Input System's Keyboard.current key control. Any missing type, key or error on a
 * path makes that path return false, so the check falls through to the other path.
 */
using RenteVik.DirectConnect.Common;

namespace RenteVik.DirectConnect.Warnings;

/// <summary>
/// Reads a single key as "was pressed this frame" through IL2CPP reflection, so no Unity module beyond CoreModule
/// is needed. Handles both Unity's legacy Input Manager and the newer Input System ("Both" mode also works).
/// </summary>
internal static class KeyInput
{
    /// <summary>
    /// _initialized is set once and never reset. _legacyFailed turns off the legacy path for the
    /// rest of the session.
    /// </summary>
    private static bool _initialized;
    private static System.Reflection.MethodInfo? _legacyGetKeyDown;
    private static System.Type? _keyCodeType;
    private static bool _legacyFailed;

    private static System.Reflection.PropertyInfo? _keyboardCurrent;

    public static bool WasPressed(string keyName)
    {
        if (string.IsNullOrWhiteSpace(keyName))
        {
            return false;
        }

        if (!_initialized)
        {
            Initialize();
        }

        return LegacyPressed(keyName) || InputSystemPressed(keyName);
    }

    private static void Initialize()
    {
        // Set before the lookups, so a failed lookup is not retried every frame.
        _initialized = true;

        System.Type? input = Reflect.FindType("UnityEngine.Input");
        _keyCodeType = Reflect.FindType("UnityEngine.KeyCode");
        if (input != null && _keyCodeType != null)
        {
            _legacyGetKeyDown = input.GetMethod("GetKeyDown", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new[] { _keyCodeType }, null);
        }

        _keyboardCurrent = Reflect.FindType("UnityEngine.InputSystem.Keyboard")?.GetProperty("current", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

        Plugin.Logger.LogInfo($"Keyboard input: legacy Input Manager={_legacyGetKeyDown != null}, Input System={_keyboardCurrent != null}.");
    }

    private static bool LegacyPressed(string keyName)
    {
        if (_legacyGetKeyDown == null || _legacyFailed)
        {
            return false;
        }

        try
        {
            // An unknown name such as "Foo" throws ArgumentException and returns false, but leaves
            // the legacy path enabled. Any other exception disables it permanently.
            object keyCode = System.Enum.Parse(_keyCodeType!, keyName, ignoreCase: true);
            return (bool)_legacyGetKeyDown.Invoke(null, new[] { keyCode })!;
        }
        catch (System.ArgumentException)
        {
            return false;
        }
        catch
        {
            _legacyFailed = true;
            return false;
        }
    }

    private static bool InputSystemPressed(string keyName)
    {
        if (_keyboardCurrent == null)
        {
            return false;
        }

        try
        {
            object? keyboard = _keyboardCurrent.GetValue(null);
            if (keyboard == null)
            {
                return false;
            }

            // Keyboard exposes one property per key, named e.g. "f5Key".
            string propertyName = char.ToLowerInvariant(keyName[0]) + keyName.Substring(1) + "Key";
            // Because of IgnoreCase, "INSERT" becomes "iNSERTKey" and still matches the
            // "insertKey" property.
            System.Reflection.PropertyInfo? keyProperty = keyboard.GetType().GetProperty(propertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (keyProperty?.GetValue(keyboard) is not object keyControl)
            {
                return false;
            }

            object? wasPressed = keyControl.GetType().GetProperty("wasPressedThisFrame")?.GetValue(keyControl);
            // Counts as pressed only when the control has a wasPressedThisFrame property that
            // returns true.
            return wasPressed is bool pressed && pressed;
        }
        catch
        {
            // Unlike the legacy path, a failure here does not disable anything, so it is tried
            // again on the next call.
            return false;
        }
    }
}
