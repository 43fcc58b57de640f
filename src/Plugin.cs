/*
 * Sets up the mod once at plugin load: it binds the config entries, adds a persistent controller
 * object whose Update and LateUpdate drive the per-frame work, then applies the Harmony patches
 * and the KCP flush hook. The order matters: the logger and config are assigned first because the
 * controller, the patches and the warning hider all read them.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using RenteVik.DirectConnect.Tuning;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace RenteVik.DirectConnect;

[BepInPlugin(Guid, Name, Version)]
public sealed class Plugin : BasePlugin
{
    public const string Guid = "melvolio.rentevik.direct-connect";
    public const string Name = "Direct Connect";
    public const string Version = "1.0.0";

    /// <summary>
    /// Assigned only in Load and BindConfig, so other classes may read these only after Load has
    /// run.
    /// </summary>
    internal static ManualLogSource Logger = null!;
    internal static ConfigEntry<string> Language = null!;
    internal static ConfigEntry<TuningMode> Mode = null!;
    internal static ConfigEntry<int> SendRate = null!;
    internal static ConfigEntry<bool> FlushKcp = null!;
    internal static ConfigEntry<string> HideWarningsKey = null!;
    internal static ConfigEntry<bool> HideWarningsOnStart = null!;

    public override void Load()
    {
        Logger = Log;
        BindConfig();

        // The type has to be registered with the IL2CPP runtime before AddComponent can attach it.
        ClassInjector.RegisterTypeInIl2Cpp<ModController>();
        GameObject host = new GameObject("DirectConnectController");
        // Keeps the controller alive across scene loads, so its per-frame ticks keep running.
        Object.DontDestroyOnLoad(host);
        host.AddComponent<ModController>();

        Harmony harmony = new Harmony(Guid);
        harmony.PatchAll();
        KcpFlusher.Install(harmony);

        // SetHidden(true) scans and hides right away; after that, the controller's LateUpdate
        // keeps banners hidden.
        if (HideWarningsOnStart.Value)
        {
            Warnings.WarningHider.SetHidden(true);
        }

        Logger.LogInfo($"Loaded. Mode={Mode.Value}, SendRate={SendRate.Value} Hz, FlushKcp={FlushKcp.Value}, hide warnings: {HideWarningsKey.Value}.");
    }

    private void BindConfig()
    {
        Language = Config.Bind("General", "Language", "auto", $"Language of the mod's texts. 'auto' follows the game's language (falls back to the system language). Or force one of: {string.Join(", ", Localization.Translations.Codes)}.");
        Mode = Config.Bind("Network", "SendRateMode", TuningMode.DirectIpOnly, "When to raise the send rate. DirectIpOnly = only when connected by IP (client) / when every remote player is connected by IP (host). Always = every session (players without the mod may see jittery movement). Off = never.");
        // The value is limited to 30–120 Hz.
        SendRate = Config.Bind("Network", "SendRate", 60, new ConfigDescription("Mirror send rate in Hz (game default: 30). All players should use the same value.", new AcceptableValueRange<int>(30, 120)));
        FlushKcp = Config.Bind("Network", "FlushKcpEveryFrame", true, "Flush KCP reliable data every frame instead of every 10 ms. Works without the mod on the other side.");
        HideWarningsKey = Config.Bind("Warnings", "ToggleKey", "F5", "Key that shows/hides the game's warning banners, e.g. 'No network connection' (Unity KeyCode name: F5, F6, Insert, ...).");
        HideWarningsOnStart = Config.Bind("Warnings", "HiddenOnStart", false, "Hide warning banners from the start, without pressing the key first.");
    }
}
