/*
 * Classifies a typed address as an IP literal, a host name or invalid, and resolves host names
 * through an asynchronous DNS lookup. Only one lookup is tracked at a time. Tick must be called
 * repeatedly: it polls the task, applies the timeout and runs exactly one of the two callbacks.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

namespace RenteVik.DirectConnect.Networking;

/// <summary>
/// Turns a typed value into the form the game's transport accepts, resolving a host name
/// to an IP address.
/// </summary>
internal static class AddressResolver
{
    /// <summary>
    /// Compared against unscaled time, so pausing or changing the time scale does not stretch the
    /// timeout.
    /// </summary>
    private const float TimeoutSeconds = 10f;

    private static Task<IPAddress[]>? _pending;
    private static string? _pendingHost;
    private static float _startedAt;
    private static Action<string>? _onResolved;
    private static Action? _onFailed;

    public static bool Busy => _pending != null;

    public static AddressKind Classify(string? input, out string address)
    {
        // Brackets and a trailing dot are stripped, so "[::1]" becomes "::1" and "host.example."
        // becomes "host.example".
        address = (input ?? string.Empty).Trim().TrimStart('[').TrimEnd(']').TrimEnd('.');
        if (address.Length == 0) return AddressKind.Invalid;

        if (IPAddress.TryParse(address, out IPAddress ip))
        {
            return ip.AddressFamily switch
            {
                AddressFamily.InterNetwork => address.Split('.').Length == 4 ? AddressKind.IpAddress : AddressKind.Invalid,
                AddressFamily.InterNetworkV6 => AddressKind.IpAddress,
                _ => AddressKind.Invalid
            };
        }

        // Anything that is neither an IP nor a DNS-style name, such as text with spaces, is
        // invalid.
        return Uri.CheckHostName(address) == UriHostNameType.Dns ? AddressKind.HostName : AddressKind.Invalid;
    }

    /// <summary>
    /// Resolves off the main thread; the result is delivered from Tick on the main thread, so it may touch the game.
    /// </summary>
    public static void Resolve(string host, Action<string> onResolved, Action onFailed)
    {
        _pendingHost = host;
        _onResolved = onResolved;
        _onFailed = onFailed;
        _startedAt = Time.unscaledTime;
        _pending = Dns.GetHostAddressesAsync(host);

        Plugin.Logger.LogInfo($"Resolving {host}...");
    }

    public static void Tick()
    {
        if (_pending == null) return;

        // The timeout is only noticed when Tick runs, so the delay can exceed ten seconds.
        bool timedOut = Time.unscaledTime - _startedAt > TimeoutSeconds;
        if (!_pending.IsCompleted && !timedOut) return;

        Task<IPAddress[]> task = _pending;
        Action<string>? resolved = _onResolved;
        Action? failed = _onFailed;
        // State is cleared before the callbacks run, so a callback can safely start a new Resolve.
        _pending = null;
        _onResolved = null;
        _onFailed = null;

        // A faulted, cancelled or still-running task yields no address and takes the failure path.
        IPAddress? ip = task.Status == TaskStatus.RanToCompletion ? Choose(task.Result) : null;

        if (ip == null)
        {
            // _pendingHost is not cleared, so it still names the host in these log lines.
            Plugin.Logger.LogWarning(timedOut ? $"Resolving {_pendingHost} timed out." : $"Host {_pendingHost} not found.");
            failed?.Invoke();
            return;
        }

        Plugin.Logger.LogInfo($"Resolved {_pendingHost} -> {ip}.");
        resolved?.Invoke(ip.ToString());
    }

    /// <summary>
    /// Prefers an IPv4 answer over an IPv6 one.
    /// </summary>
    private static IPAddress? Choose(IPAddress[]? addresses)
    {
        if (addresses == null || addresses.Length == 0) return null;
        // Any other address families are ignored; if none remain, the result is null and the
        // lookup fails.
        return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
            ?? addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6);
    }
}
