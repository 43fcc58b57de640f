/*
 * Installs Harmony postfixes on the KCP transport's server and client late-update methods, found
 * by reflection under either namespace or by bare type name. After each late update, the postfix
 * finds the kcp object of every server connection, or of the client, and invokes its parameterless
 * Flush method. That method is looked up once per kcp type and cached. All calls share the static
 * error state: a successful flush resets the count and sets Active once, and five failing frames
 * in a row latch _disabled, which stops any further flushing.
 */
using System.Collections.Generic;
using System.Reflection;
using RenteVik.DirectConnect.Common;
using HarmonyLib;

namespace RenteVik.DirectConnect.Tuning;

/// <summary>
/// Pushes queued messages onto the wire at the end of every frame, instead of waiting for the
/// transport's internal update interval.
/// </summary>
internal static class KcpFlusher
{
    private const int MaxErrors = 5;

    /// <summary>
    /// Null results are cached too, so a type without Flush is searched and warned about only once.
    /// </summary>
    private static readonly Dictionary<System.Type, MethodInfo> FlushMethods = new();
    private static bool _disabled;
    private static int _errors;

    public static bool Active { get; private set; }

    public static void Install(Harmony harmony)
    {
        var type = Reflect.FindType("kcp2k.KcpTransport")
                   ?? Reflect.FindType("Il2Cppkcp2k.KcpTransport")
                   ?? Reflect.FindTypeByName("KcpTransport");

        if (type == null)
        {
            Plugin.Logger.LogWarning("KcpTransport not found - KCP flush disabled.");
            return;
        }

        Patch(harmony, type, "ServerLateUpdate", nameof(ServerPostfix));
        Patch(harmony, type, "ClientLateUpdate", nameof(ClientPostfix));
    }

    private static void Patch(Harmony harmony, System.Type type, string method, string postfix)
    {
        // DeclaredOnly with EmptyTypes matches only a parameterless method declared on this type
        // itself, not one it inherits.
        var target = type.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
        if (target == null)
        {
            Plugin.Logger.LogWarning($"{type.Name}.{method} not found - not patched.");
            return;
        }

        try
        {
            var patch = typeof(KcpFlusher).GetMethod(postfix, BindingFlags.NonPublic | BindingFlags.Static);
            harmony.Patch(target, postfix: new HarmonyMethod(patch));
        }
        catch (System.Exception exception)
        {
            Plugin.Logger.LogWarning($"Could not patch {type.Name}.{method}: {exception.Message}");
        }
    }

    /// <summary>
    /// Harmony fills __instance with the patched transport by parameter name.
    /// </summary>
    private static void ServerPostfix(object __instance)
    {
        if (!Enabled)
        {
            return;
        }

        try
        {
            // A missing member throws into Fail, and one failing peer skips the remaining peers
            // for this frame.
            var connections = Reflect.Get(Reflect.Get(__instance, "server"), "connections");
            foreach (var peer in Reflect.Iterate(connections))
            {
                FlushPeer(peer);
            }
        }
        catch (System.Exception exception)
        {
            Fail(exception);
        }
    }

    private static void ClientPostfix(object __instance)
    {
        if (!Enabled)
        {
            return;
        }

        try
        {
            FlushPeer(Reflect.Get(__instance, "client"));
        }
        catch (System.Exception exception)
        {
            Fail(exception);
        }
    }

    /// <summary>
    /// The config value is read on every call, so toggling it works at runtime; _disabled, once
    /// set, stays set.
    /// </summary>
    private static bool Enabled => !_disabled && Plugin.FlushKcp.Value;

    private static void FlushPeer(object peer)
    {
        if (peer == null)
        {
            return;
        }

        // The kcp instance sits on the peer itself or on its 'peer' or 'connection' member.
        var kcp = Reflect.Get(peer, "kcp")
                  ?? Reflect.Get(Reflect.Get(peer, "peer"), "kcp")
                  ?? Reflect.Get(Reflect.Get(peer, "connection"), "kcp");

        if (kcp == null)
        {
            return;
        }

        var flush = GetFlush(kcp.GetType());
        if (flush == null)
        {
            return;
        }

        // Errors propagate to the caller, which counts them in Fail.
        flush.Invoke(kcp, null);
        // Only errors with no successful flush between them count toward the limit.
        _errors = 0;

        if (!Active)
        {
            Active = true;
            Plugin.Logger.LogInfo("KCP per-frame flush is active.");
        }
    }

    private static MethodInfo GetFlush(System.Type type)
    {
        if (FlushMethods.TryGetValue(type, out var cached))
        {
            return cached;
        }

        var method = type.GetMethod("Flush", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
        FlushMethods[type] = method;

        if (method == null)
        {
            Plugin.Logger.LogWarning($"{type.FullName} has no Flush(); KCP flush inactive.");
        }

        return method;
    }

    private static void Fail(System.Exception exception)
    {
        // Pre-increment: the fifth error takes _errors from 4 to 5, 5 < 5 is false, so flushing is
        // disabled.
        if (++_errors < MaxErrors)
        {
            return;
        }

        _disabled = true;
        // MethodInfo.Invoke wraps exceptions in TargetInvocationException, so the inner message is
        // the useful one.
        Plugin.Logger.LogWarning($"KCP flush disabled after repeated errors: {exception.InnerException?.Message ?? exception.Message}");
    }
}
