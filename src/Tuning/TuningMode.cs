namespace RenteVik.DirectConnect.Tuning;

/// <summary>When <see cref="SendRateTuner"/> raises the send rate (config Network.SendRateMode).</summary>
public enum TuningMode
{
    /// <summary>Only in sessions reached over a direct IP connection.</summary>
    DirectIpOnly,

    /// <summary>In every session.</summary>
    Always,

    /// <summary>Never.</summary>
    Off,
}
