/*
 * Drives each job of the plug-in end to end. Every test builds a new Host, acts on the menu,
 * network state or input, and advances frames. It then checks UI text, component values, Harmony
 * patches, Mirror and KCP state, or the captured log. Several checks depend on how many frames or
 * seconds of game time pass, since Frames takes both a count and a per-frame delta. Two tests
 * change process-wide state that Host does not reset, an extra Harmony patch and the UI culture,
 * and undo it themselves.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using HarmonyLib;
using kcp2k;
using Mirror;
using RenteVik.DirectConnect.Tuning;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace RenteVik.DirectConnect.Tests;

/// <summary>One test for each job of ../shared/JOBS.md, from Plugin.Load on the stand-in game.</summary>
public sealed class JobTests
{
    [Fact]
    public void Load_BindsTheConfigFile_PatchesTheGame_AndHidesBannersAtOnce()
    {
        var host = new Host("[General]\nLanguage = de\n[Network]\n# a comment\nSendRateMode = always\nSendRate = 500\nFlushKcpEveryFrame = false\n[Warnings]\nToggleKey = F6\nHiddenOnStart = true\n");

        // The config asks for SendRate 500 but the test expects 120, and the lowercase "always"
        // must still read as TuningMode.Always. The "# a comment" line must be skipped.
        Assert.Equal(("de", TuningMode.Always, 120, false, "F6"), (Plugin.Language.Value, Plugin.Mode.Value, Plugin.SendRate.Value, Plugin.FlushKcp.Value, Plugin.HideWarningsKey.Value));
        Assert.Equal("DirectConnectController", Object.FindObjectsByType<ModController>(FindObjectsSortMode.None).Single().name);
        MethodBase[] patched = Harmony.GetAllPatchedMethods().ToArray();
        Assert.Contains(typeof(JoinMenu).GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.NonPublic), patched);
        Assert.Contains(typeof(KcpTransport).GetMethod(nameof(KcpTransport.ServerLateUpdate)), patched);
        Assert.Contains(typeof(KcpTransport).GetMethod(nameof(KcpTransport.ClientLateUpdate)), patched);
        // Checked before any frame runs, so HiddenOnStart must hide the banner during Load itself.
        Assert.Equal(0f, Banner().GetComponent<CanvasGroup>()!.alpha);
        Assert.Contains("Loaded. Mode=Always, SendRate=120 Hz, FlushKcp=False, hide warnings: F6.", host.Log);
    }

    [Fact]
    public void JoinMenu_GetsTheSectionTwoFramesLater_BelowTheRoomCodeBlock()
    {
        var host = new Host();
        Transform block = host.Menu.joinMenu.addressField.transform.parent!;
        Transform back = host.Menu.joinMenu.transform.Find("BackButton")!;
        float backY = back.position.y;

        host.Menu.joinMenu.gameObject.SetActive(true);
        host.Frames(1);
        // After one frame the section must not exist yet; it appears on the second.
        Assert.Null(block.parent!.Find("IpJoinSection"));
        host.Frames(1);

        Transform section = block.parent!.Find("IpJoinSection")!;
        // The section sits directly after the room-code block under the same parent.
        Assert.Equal(block.GetSiblingIndex() + 1, section.GetSiblingIndex());
        // The copied section carries no LocalizedText, so the game's own localisation cannot
        // overwrite its text.
        Assert.Empty(section.GetComponentsInChildren<LocalizedText>(true));
        TMP_Text heading = section.Find("Subheading")!.GetComponent<TMP_Text>()!;
        Assert.Equal("Join via IP", heading.text);
        Assert.Equal("Join <font=\"CLIENT\">A</font>", section.Find("PlayButton/Text (TMP)")!.GetComponent<TMP_Text>()!.text);
        // Heights must fall in this order: the block's button, heading, address, password, the
        // section's button, then the back button. The back button must also end lower than before.
        float[] top = { block.Find("PlayButton")!.position.y, heading.transform.position.y, section.Find("AddressField")!.position.y, section.Find("IpJoinPassword")!.position.y, section.Find("PlayButton")!.position.y, back.position.y };
        Assert.Equal(top.OrderByDescending(y => y), top);
        Assert.True(back.position.y < backY);

        // Opened again, the menu binds the section that is there.
        heading.text = string.Empty;
        host.Menu.joinMenu.gameObject.SetActive(false);
        host.OpenJoinMenu();
        Assert.Single(Enumerable.Range(0, block.parent.childCount), i => block.parent.GetChild(i).name == "IpJoinSection");
        Assert.Equal("Join via IP", heading.text);
    }

    [Fact]
    public void JoinByIp_EnterInThePasswordField_ConnectsToTheAddress()
    {
        var host = new Host();
        Transform section = host.OpenJoinMenu();
        // The spaces and brackets around the IPv6 address must be dropped, so the log names ::1.
        Host.Field(section, "AddressField").text = " [::1] ";
        TMP_InputField password = Host.Field(section, "IpJoinPassword");
        password.text = "pw";
        // Submitting in the password field must join just as the button does.
        password.onSubmit.Invoke(password.text);

        Assert.True(host.Menu.joinMenu.connectingMenu.activeSelf);
        Assert.False(host.Menu.joinMenu.gameObject.activeSelf);
        Assert.Contains("[Game] Connected to ::1 over KCP.", host.Log);
    }

    [Fact]
    public void JoinByIp_InvalidAddressOrEmptyPassword_ShowsTheErrorInThatField()
    {
        var host = new Host();
        Transform section = host.Join("10.0.1", "pw");
        TMP_InputField address = Host.Field(section, "AddressField");
        TMP_InputField password = Host.Field(section, "IpJoinPassword");
        // An invalid address clears the address field and puts the error in its placeholder, while
        // the password text is kept.
        Assert.Equal((string.Empty, "Invalid address", "pw"), (address.text, Host.Placeholder(address), password.text));

        address.text = "10.0.0.1";
        password.text = string.Empty;
        Host.Click(section);
        // With a valid address and no password, the address stays and the error goes to the
        // password placeholder; neither case connects.
        Assert.Equal(("10.0.0.1", "Password required"), (address.text, Host.Placeholder(password)));
        Assert.False(NetworkClient.isConnected);
    }

    [Fact]
    public void JoinByHostName_LocksTheSectionWhileResolving_ThenJoinsTheAnswer()
    {
        var host = new Host();
        Transform section = host.Join("localhost", "pw");
        CanvasGroup group = section.GetComponent<CanvasGroup>()!;
        // While the name resolves, the section is dimmed to half alpha and made non-interactable.
        Assert.Equal((0.5f, false), (group.alpha, group.interactable));

        // Waits at most 500 rounds of 10 ms plus one frame each, about five seconds, for the
        // connection.
        for (int i = 0; i < 500 && !NetworkClient.isConnected; i++)
        {
            Thread.Sleep(10); // A real DNS lookup.
            host.Frames(1);
        }

        // localhost may resolve to IPv4 or IPv6, so either address is accepted.
        Assert.Matches(@"\[Game\] Connected to (127\.0\.0\.1|::1) over KCP\.", host.Log);
        Assert.Equal((1f, true), (group.alpha, group.interactable));
    }

    [Fact]
    public void JoinByHostName_UnknownOrUnansweredHost_ShowsHostNotFound()
    {
        var host = new Host();
        Transform section = host.Join("no-such-host.invalid", "pw");
        // Eleven frames of one second each give eleven seconds of game time before the check.
        host.Frames(11, 1f);

        TMP_InputField address = Host.Field(section, "AddressField");
        Assert.Equal((string.Empty, "Host not found"), (address.text, Host.Placeholder(address)));
        Assert.False(NetworkClient.isConnected);
    }

    [Fact]
    public void PasswordPanel_GetsTheTypedPasswordOnce()
    {
        var host = new Host();
        host.Join("127.0.0.1", "secret");
        PasswordMenu panel = host.Menu.passwordMenu;
        Assert.True(panel.gameObject.activeSelf);
        host.Frames(1);

        // The panel is open right after the join and closed one frame later, and the typed
        // password is the only message on the wire.
        Assert.False(panel.gameObject.activeSelf);
        Kcp kcp = ((KcpTransport)Transport.active!).client!.peer.kcp;
        Assert.Equal("secret", Encoding.UTF8.GetString(kcp.wire.Single()));

        panel.passwordField.text = string.Empty;
        panel.gameObject.SetActive(true);
        host.Frames(1);
        // Reopened with an empty field, the panel stays open and empty, so the password is
        // supplied only once.
        Assert.True(panel.gameObject.activeSelf);
        Assert.Empty(panel.passwordField.text);
    }

    [Fact]
    public void SendRate_RaisedInADirectSession_RestoredWhenItEnds()
    {
        var host = new Host();
        host.Join("127.0.0.1", "pw");
        // 31 frames of 1/60 s is about half a second; all four rates must read 60, and 30 again
        // after the disconnect.
        host.Frames(31);
        Assert.Equal((60, 60, 60, 60), Rates());

        NetworkClient.Disconnect();
        host.Frames(31);
        Assert.Equal((30, 30, 30, 30), Rates());
    }

    [Fact]
    public void KcpFlush_FlushesEachConnectionEveryFrame_AndTurnsOffAfterFiveErrors()
    {
        var host = new Host();
        var transport = NetworkManager.singleton!.GetComponent<KcpTransport>()!;
        // The active transport and server state are set by hand, and one KcpPeer is registered
        // under connection id 1.
        Transport.active = transport;
        NetworkServer.active = true;
        var peer = new KcpPeer();
        transport.server.connections[1] = peer;
        peer.kcp.Send(new byte[] { 1 });
        host.Frames(1);
        // One frame must flush the queued byte onto the wire.
        Assert.Single(peer.kcp.wire);

        // A separate Harmony id lets UnpatchAll remove only this prefix and keep the plug-in's
        // patches.
        var failing = new Harmony("tests.failing-flush");
        failing.Patch(typeof(Kcp).GetMethod(nameof(Kcp.Flush)), prefix: new HarmonyMethod(typeof(JobTests).GetMethod(nameof(FailFlush), BindingFlags.Static | BindingFlags.NonPublic)));
        // Each of these five frames makes Flush throw once.
        host.Frames(5);
        failing.UnpatchAll(failing.Id);
        peer.kcp.Send(new byte[] { 2 });
        host.Frames(1);

        // After five errors the second byte stays queued, so the wire still holds only the first.
        Assert.Single(peer.kcp.wire);
        Assert.Contains("KCP flush disabled after repeated errors: socket closed", host.Log);
    }

    [Fact]
    public void ToggleKey_HidesBanners_NewOnesToo_ThenRestoresEachOwnValues()
    {
        var host = new Host();
        CanvasGroup own = Banner().gameObject.AddComponent<CanvasGroup>();
        own.alpha = 0.8f;
        // With no config given, the toggle key is F5.
        Input.Press(KeyCode.F5);
        host.Frames(1);
        Assert.Equal((0f, false), (own.alpha, own.blocksRaycasts));

        // A warning created after hiding, whose label holds rich-text Polish, must be hidden
        // within 20 frames too.
        var later = new GameObject("Popup", typeof(Message_Warning));
        later.transform.SetParent(Banner().parent, false);
        var label = new GameObject("Text (TMP)", typeof(TMP_Text));
        label.transform.SetParent(later.transform, false);
        label.GetComponent<TMP_Text>()!.text = "<b>UWAGA</b>\nBrak połączenia";
        host.Frames(20);
        Assert.Equal(0f, later.GetComponent<CanvasGroup>()!.alpha);

        Input.Press(KeyCode.F5);
        host.Frames(1);
        Assert.Equal((0.8f, true), (own.alpha, own.blocksRaycasts));
        // Showing again restores the banner's own alpha and raycast setting, and removes the
        // CanvasGroup that was added to the later warning.
        Assert.Null(later.GetComponent<CanvasGroup>());
    }

    [Fact]
    public void Language_FromTheConfig_ElseTheGame_ElseTheSystem_ElseEnglish()
    {
        Assert.Equal("Dołącz przez IP", Heading(new Host("[General]\nLanguage = Polish")));

        var host = new Host();
        // The game's language is set after Load and still takes effect, so it is read when the
        // menu opens.
        LocalizationManager.instance!.currentLanguage = LocalizationManager.Language.PortugueseBrazil;
        Assert.Equal("Entrar por IP", Heading(host));

        CultureInfo culture = CultureInfo.CurrentUICulture;
        try
        {
            // An unknown config code and no game localisation leave the choice to the system UI
            // culture.
            host = new Host("[General]\nLanguage = xx");
            LocalizationManager.instance = null;
            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            Assert.Equal("IPで参加", Heading(host));

            host = new Host();
            LocalizationManager.instance = null;
            // A system language with no translation falls back to English.
            CultureInfo.CurrentUICulture = new CultureInfo("hu-HU");
            Assert.Equal("Join via IP", Heading(host));
        }
        finally
        {
            // The UI culture is process state, so it is restored even when an assertion fails.
            CultureInfo.CurrentUICulture = culture;
        }
    }

    /// <summary>
    /// Returns bool to fit a Harmony prefix but throws on every call, so each Flush fails while the
    /// patch is applied.
    /// </summary>
    private static bool FailFlush() => throw new InvalidOperationException("socket closed");

    /// <summary>
    /// Single throws unless exactly one warning is named "Message_Warning", so added warnings with
    /// other names do not disturb it.
    /// </summary>
    private static Transform Banner() => Object.FindObjectsByType<Message_Warning>(FindObjectsSortMode.None).Single(b => b.name == "Message_Warning").transform;

    /// <summary>
    /// Opening the menu takes two frames, so the heading is read in the language chosen at that
    /// point.
    /// </summary>
    private static string Heading(Host host) => host.OpenJoinMenu().Find("Subheading")!.GetComponent<TMP_Text>()!.text;

    /// <summary>
    /// Order: server tick rate, client send rate, then the NetworkManager's send rate and server
    /// tick rate.
    /// </summary>
    private static (int, int, int, int) Rates() =>
        (NetworkServer.tickRate, NetworkClient.sendRate, NetworkManager.singleton!.sendRate, NetworkManager.singleton.serverTickRate);
}
