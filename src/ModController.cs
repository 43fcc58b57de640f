using RenteVik.DirectConnect.Networking;
using RenteVik.DirectConnect.Tuning;
using RenteVik.DirectConnect.UI;
using RenteVik.DirectConnect.Warnings;
using UnityEngine;

namespace RenteVik.DirectConnect;

/// <summary>
/// Single MonoBehaviour hosting every per-frame duty of the mod: ticking the Direct Connect section of the
/// Host/Join panel, resolving pending IP lookups, auto-filling the server password, tuning the Mirror send rate,
/// and hiding the game's banner warnings.
/// </summary>
public sealed class ModController : MonoBehaviour
{
    /// <summary>
    /// Il2CppInterop needs this constructor on every injected type so it can wrap the native object
    /// it creates.
    /// </summary>
    public ModController(System.IntPtr pointer) : base(pointer)
    {
    }

    /// <summary>How often (seconds) the send rate tuning decision is (re-)evaluated.</summary>
    private const float TuningInterval = 0.5f;

    private float _nextTuning;

    private void Update()
    {
        IpJoinSection.Tick();
        AddressResolver.Tick();
        PasswordAutoFill.Tick();

        // Each duty is guarded separately, so an exception in one does not skip the rest of the
        // frame or repeat as an unhandled error every frame.
        try
        {
            WarningHider.HandleToggleKey();
        }
        catch (System.Exception exception)
        {
            Plugin.Logger.LogError($"Warning toggle failed: {exception.Message}");
        }

        // Unscaled time keeps the tuning schedule running when the game's time scale is 0.
        if (Time.unscaledTime < _nextTuning)
        {
            return;
        }

        _nextTuning = Time.unscaledTime + TuningInterval;
        try
        {
            SendRateTuner.Evaluate();
        }
        catch (System.Exception exception)
        {
            Plugin.Logger.LogError($"Send rate evaluation failed: {exception.Message}");
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update, so the banners are hidden again after the game's own
    /// code has run this frame.
    /// </summary>
    private void LateUpdate()
    {
        try
        {
            WarningHider.Tick();
        }
        catch (System.Exception exception)
        {
            Plugin.Logger.LogError($"Hiding warnings failed: {exception.Message}");
        }
    }
}
