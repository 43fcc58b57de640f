using UnityEngine;

namespace RenteVik.DirectConnect.Networking;

/// <summary>
/// Supplies the typed password to the game's own "Password Required" panel.
///
/// The panel is the host's existing "Server requires password" setting; this class only fills
/// in and submits the password the player typed.
/// </summary>
internal static class PasswordAutoFill
{
    private const float TimeoutSeconds = 60f;

    private static string _password = string.Empty;
    private static bool _armed;
    private static float _armedAt;

    public static void Arm(string password)
    {
        _password = password ?? string.Empty;
        // An empty password leaves it unarmed, so the player fills the panel by hand.
        _armed = _password.Length > 0;
        _armedAt = Time.unscaledTime;
    }

    public static void Disarm()
    {
        _armed = false;
        _password = string.Empty;
    }

    public static void Tick()
    {
        if (!_armed) return;

        // After 60 seconds the password is dropped, so an unrelated later panel is not filled.
        if (Time.unscaledTime - _armedAt > TimeoutSeconds)
        {
            Disarm();
            return;
        }

        MainMenuManager manager = MainMenuManager.instance;
        if (manager == null) return;

        PasswordMenu menu = manager.passwordMenu;
        // Polled each tick until the panel is actually shown.
        if (menu == null || !menu.gameObject.activeInHierarchy) return;
        if (menu.passwordField == null)
        {
            Disarm();
            return;
        }

        menu.passwordField.text = _password;
        // Disarmed before submitting, so the password is submitted once; if the panel comes back
        // after a rejection it is not refilled.
        Disarm();
        menu.SubmitPassword();

        Plugin.Logger.LogInfo("Submitted the password requested by the host.");
    }
}
