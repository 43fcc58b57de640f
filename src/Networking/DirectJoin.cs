using System;

namespace RenteVik.DirectConnect.Networking;

/// <summary>
/// Connects to a resolved address through the game's own steps.
/// </summary>
internal static class DirectJoin
{
    public const int Port = 7777;

    public static void Join(JoinMenu menu, string address, string password)
    {
        try
        {
            // Arm before the password panel can be raised by the connection.
            PasswordAutoFill.Arm(password);

            menu.GoToConnectingMenu();
            NetworkMinder.SetTransportAndConnect(address);

            // A plain IPv6 literal must be bracketed to carry a port.
            string endpoint = address.Contains(':') ? $"[{address}]:{Port}" : $"{address}:{Port}";
            Plugin.Logger.LogInfo($"Connecting directly to {endpoint}.");
        }
        catch (Exception ex)
        {
            // Disarmed so a later password panel is not filled with this password.
            PasswordAutoFill.Disarm();
            Plugin.Logger.LogError($"Join via IP failed: {ex}");
        }
    }
}
