namespace RenteVik.DirectConnect.Networking;

/// <summary>What <see cref="AddressResolver.Classify"/> made of a typed address.</summary>
public enum AddressKind
{
    Invalid,
    IpAddress,
    HostName,
}
