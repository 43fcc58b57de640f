// Stand-in for Big Walk's own scripts in Assembly-CSharp that Direct Connect touches: the join menu, the main menu
// manager, the password panel, NetworkMinder, the localisation manager and component, and the warning banner.
// See README.
using System;
using System.Text;
using kcp2k;
using Mirror;
using TMPro;
using UnityEngine;

/// <summary>The join menu; its room-code field is <see cref="addressField"/>.</summary>
public sealed class JoinMenu : MonoBehaviour
{
    public TMP_InputField addressField = null!;
    public GameObject connectingMenu = null!;

    /// <summary>Leaves the join menu for the connecting screen.</summary>
    public void GoToConnectingMenu()
    {
        gameObject.SetActive(false);
        connectingMenu.SetActive(true);
    }

    private void OnEnable()
    {
        addressField.text = string.Empty;
    }
}

/// <summary>The main menu and its panels.</summary>
public sealed class MainMenuManager : MonoBehaviour
{
    public static MainMenuManager? instance;

    public JoinMenu joinMenu = null!;
    public PasswordMenu passwordMenu = null!;
}

/// <summary>The panel raised when the host asks for a password.</summary>
public sealed class PasswordMenu : MonoBehaviour
{
    public TMP_InputField passwordField = null!;

    /// <summary>Sends the typed password to the server over the client's KCP connection, and closes the panel.</summary>
    public void SubmitPassword()
    {
        (Transport.active as KcpTransport)?.client?.peer.kcp.Send(Encoding.UTF8.GetBytes(passwordField.text));
        Console.WriteLine($"[Game] Submitted password \"{passwordField.text}\".");
        gameObject.SetActive(false);
    }
}

/// <summary>The game's connection steps.</summary>
public static class NetworkMinder
{
    /// <summary>Puts Mirror on the KCP transport and connects; the host then asks for its password.</summary>
    public static void SetTransportAndConnect(string address)
    {
        var transport = NetworkManager.singleton!.GetComponent<KcpTransport>()!;
        Transport.active = transport;
        transport.client = new KcpClient();
        NetworkClient.isConnected = true;
        Console.WriteLine($"[Game] Connected to {address} over KCP.");

        MainMenuManager.instance!.passwordMenu.gameObject.SetActive(true);
    }
}

/// <summary>The game's language setting.</summary>
public sealed class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager? instance;

    public Language currentLanguage = Language.English;

    public enum Language
    {
        English,
        Polish,
        German,
        French,
        Spanish,
        PortugueseBrazil,
        Russian,
        Japanese,
        ChineseSimplified,
    }
}

/// <summary>The game's localisation component: puts its text into the label each time it is enabled.</summary>
public sealed class LocalizedText : MonoBehaviour
{
    public string text = string.Empty;

    private void OnEnable()
    {
        GetComponent<TMP_Text>()!.text = text;
    }
}

/// <summary>The game's warning banner script.</summary>
public sealed class Message_Warning : MonoBehaviour
{
}
