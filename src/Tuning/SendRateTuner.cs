using System;
using System.Net;
using RenteVik.DirectConnect.Common;
using UnityEngine;

namespace RenteVik.DirectConnect.Tuning;

/// <summary>
/// Raises the Mirror tick and send rate of a direct-connect session.
///
/// By default the rate is only raised for sessions reached over a direct IP connection. The original
/// rate is restored once the session ends.
///
/// The Mirror types are looked up by name on first use.
/// </summary>
internal static class SendRateTuner
{
    private static bool _searched;
    private static Type? _server, _client, _manager, _transport;

    // The rate before we touched it, restored once the session ends.
    private static int? _originalRate;
    private static bool _inSession;
    private static bool _kcpChecked;
    private static float _sessionStart;

    public static void Evaluate()
    {
        // Types are looked up once; without NetworkServer tuning stays off for the whole process.
        if (!_searched) FindTypes();
        if (_server == null) return;

        bool server = Reflect.StaticBool(_server, "active");
        bool client = Reflect.StaticBool(_client, "isConnected");
        var current = Reflect.Number(Reflect.GetStatic(_server, "tickRate"));
        if (current == null) return;
        int currentRate = (int)current.Value;

        // Neither hosting nor connected means the session is over.
        if (!server && !client)
        {
            EndSession(currentRate);
            return;
        }

        // The rate is captured before any change of ours in this session.
        if (!_inSession) BeginSession(currentRate);

        bool raise = ShouldRaise(server, out string reason);
        WarnIfKcpFlushInactive(raise);

        // _originalRate is always set here, because BeginSession has run.
        int desired = raise ? Plugin.SendRate.Value : _originalRate!.Value;
        // Re-evaluated on every call, so a change of mode or players moves the rate up or back
        // down mid-session.
        if (currentRate == desired) return;

        Apply(desired);
        Plugin.Logger.LogInfo(
            $"Send rate {currentRate} -> {desired} Hz ({reason}). " +
            $"Now: server={Reflect.GetStatic(_server, "tickRate")} Hz, client={Reflect.GetStatic(_client, "sendRate")} Hz.");
    }

    // --- session state ------------------------------------------------------------

    private static void FindTypes()
    {
        _searched = true;
        _server = Reflect.Mirror("NetworkServer");
        _client = Reflect.Mirror("NetworkClient");
        _manager = Reflect.Mirror("NetworkManager");
        _transport = Reflect.Mirror("Transport");

        if (_server == null)
            Plugin.Logger.LogWarning("Mirror.NetworkServer not found - send rate tuning disabled.");
    }

    private static void BeginSession(int current)
    {
        _inSession = true;
        _sessionStart = Time.unscaledTime;
        _kcpChecked = false;
        // Only the first captured rate is kept and never cleared, so a rate this class raised is
        // never taken as the original.
        _originalRate ??= current;
    }

    private static void EndSession(int current)
    {
        if (!_inSession) return;
        _inSession = false;

        // Restored only when the rate differs from the original.
        if (_originalRate != null && current != _originalRate.Value)
        {
            Apply(_originalRate.Value);
            Plugin.Logger.LogInfo($"Session ended - send rate restored to {_originalRate.Value} Hz.");
        }
    }

    // --- the policy ---------------------------------------------------------------

    private static bool ShouldRaise(bool server, out string reason)
    {
        // Any mode other than Always or Off depends on whether the session is direct.
        switch (Plugin.Mode.Value)
        {
            case TuningMode.Always: reason = "mode Always"; return true;
            case TuningMode.Off: reason = "mode Off"; return false;
        }

        return IsDirectSession(server, out reason);
    }

    private static bool IsDirectSession(bool server, out string reason)
    {
        if (!server)
        {
            // As a client, the session is direct when the active transport is kcp2k.
            string name = Reflect.CastToRuntimeType(Reflect.GetStatic(_transport, "active"))?.GetType().Name ?? "unknown";
            reason = $"client transport {name}";
            // Matched by the transport's type name containing "Kcp".
            return name.Contains("Kcp");
        }

        // As host, count the remote players connected over IP.
        int direct = 0;
        foreach (object connection in Reflect.Iterate(Reflect.GetStatic(_server, "connections")))
        {
            // Entries without a string address, with an empty address, or "localhost" are skipped
            // and not counted.
            if (Reflect.Get(connection, "address") is not string address ||
                string.IsNullOrEmpty(address) || address == "localhost") continue;

            direct++;
            // An address that is not an IP means a player joined through another transport.
            if (!IPAddress.TryParse(address, out _))
            {
                reason = "a non-IP (Epic) player is connected";
                return false;
            }
        }

        reason = direct > 0 ? $"host, {direct} IP player(s)" : "host, no remote players";
        // A host with no remote IP players keeps the original rate.
        return direct > 0;
    }

    private static void Apply(int rate)
    {
        Reflect.SetStatic(_server, "tickRate", rate);
        Reflect.SetStatic(_client, "sendRate", rate);

        // NetworkManager keeps its own copies of both values.
        object? manager = Reflect.CastToRuntimeType(Reflect.GetStatic(_manager, "singleton"));
        // The manager is set too, matching the server and client values above.
        Reflect.Set(manager, "sendRate", rate);
        Reflect.Set(manager, "serverTickRate", rate);
    }

    private static void WarnIfKcpFlushInactive(bool directSession)
    {
        // Checked once per session and not before 10 seconds into it.
        if (_kcpChecked || Time.unscaledTime - _sessionStart < 10f) return;
        _kcpChecked = true;

        if (directSession && Plugin.FlushKcp.Value && !KcpFlusher.Active)
            Plugin.Logger.LogWarning("KCP flush found no KCP connection in this session (unknown kcp2k layout?).");
    }
}
