namespace TorreVik.Models;

/// <summary>
/// Tunnel protocol; Auto lets the engine choose.
/// </summary>
public enum TunnelProtocol
{
    Auto,
    WireGuard,
    OpenVpn,
}

public static class TunnelProtocolParser
{
    /// <summary>
    /// Case-insensitive match of a member's name; empty or unknown text gives Auto.
    /// </summary>
    public static TunnelProtocol Parse(string text) =>
        Enum.GetValues<TunnelProtocol>().FirstOrDefault(p => string.Equals(p.ToString(), text.Trim(), StringComparison.OrdinalIgnoreCase));
}
