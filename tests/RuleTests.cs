/*
 * Checks the rules beneath the jobs: address classification, language-code normalisation, the
 * host-side send-rate policy, and when the missing-KCP-connection warning appears. The last two
 * build a Host, mark the server active and add connections by address before running frames.
 */
using Mirror;
using RenteVik.DirectConnect.Localization;
using RenteVik.DirectConnect.Networking;
using Xunit;

namespace RenteVik.DirectConnect.Tests;

/// <summary>The rules that the jobs rest on.</summary>
public sealed class RuleTests
{
    [Theory]
    [InlineData("192.168.1.10", AddressKind.IpAddress, "192.168.1.10")]
    [InlineData("fe80::1", AddressKind.IpAddress, "fe80::1")]
    [InlineData(" [2001:db8::7] ", AddressKind.IpAddress, "2001:db8::7")]
    [InlineData("play.example.com.", AddressKind.HostName, "play.example.com")]
    [InlineData("10.0.1", AddressKind.Invalid, "10.0.1")]
    [InlineData("not a host!", AddressKind.Invalid, "not a host!")]
    [InlineData("  ", AddressKind.Invalid, "")]
    public void Classify(string input, AddressKind kind, string address)
    {
        // Input is trimmed, and brackets around IPv6 and a trailing dot are dropped. "10.0.1" is
        // invalid and keeps its text, and blank input gives Invalid with an empty string.
        Assert.Equal((kind, address), (AddressResolver.Classify(input, out string found), found));
    }

    [Theory]
    [InlineData("PortugueseBrazil", "pt")]
    [InlineData("Brazilian Portuguese", "pt")]
    [InlineData("DE", "de")]
    [InlineData("pl_PL", "pl")]
    [InlineData("ChineseTraditional", "zh-Hant")]
    [InlineData("zh-TW", "zh-Hant")]
    [InlineData("zh-CN", "zh-Hans")]
    [InlineData(" ", null)]
    public void Normalize(string raw, string? code)
    {
        // Game enum names, English names, any case and region suffixes all map to a short code.
        // Chinese splits into Hant or Hans by name or region, and blank input gives null.
        Assert.Equal(code, LanguageCodes.Normalize(raw));
    }

    [Theory]
    [InlineData("", "10.0.0.2,localhost", 60)]
    [InlineData("", "10.0.0.2,epic-00025f1a", 30)]
    [InlineData("", "localhost", 30)]
    [InlineData("SendRateMode = Always", "epic-00025f1a", 60)]
    [InlineData("SendRateMode = Off", "10.0.0.2", 30)]
    public void SendRatePolicy_AsHost(string mode, string addresses, int rate)
    {
        var host = new Host("[Network]\n" + mode);
        NetworkServer.active = true;
        foreach (string address in addresses.Split(','))
        {
            // The current count becomes the next key, so each address gets its own id: 0, 1 and so
            // on.
            NetworkServer.connections[NetworkServer.connections.Count] = new NetworkConnectionToClient(address);
        }

        host.Frames(1);
        Assert.Equal(rate, NetworkServer.tickRate);
    }

    [Fact]
    public void KcpFlushThatNeverStarts_IsWarnedOf10SecondsIntoADirectSession()
    {
        var host = new Host();
        NetworkServer.active = true;
        NetworkServer.connections[0] = new NetworkConnectionToClient("10.0.0.2");
        // 19 frames of 0.5 s reach 9.5 s without the warning; three more reach 11 s, so the
        // warning must appear in between.
        host.Frames(19, 0.5f);
        Assert.DoesNotContain("KCP flush found no KCP connection", host.Log);
        host.Frames(3, 0.5f);
        Assert.Contains("KCP flush found no KCP connection", host.Log);
    }
}
