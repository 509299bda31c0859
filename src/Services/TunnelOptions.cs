using TorreVik.Models;

namespace TorreVik.Services;

/// <summary>
/// Per-connection options passed to <see cref="IVpnEngine"/> — kill switch, split tunnel,
/// protocol choice and the one-tap censorship hint.
/// </summary>
public sealed class TunnelOptions
{
    /// <summary>
    /// Returns a new instance on every read, so callers never share one mutable default.
    /// </summary>
    public static TunnelOptions Default => new();

    /// <summary>When set, prefer censorship-resistant connection behaviour.</summary>
    public bool CensorshipResistant { get; init; }

    /// <summary>Explicit protocol choice (the Settings page's protocol picker).</summary>
    public TunnelProtocol PreferredProtocol { get; init; }

    /// <summary>Block all non-VPN egress while connected.</summary>
    public bool KillSwitch { get; init; }

    /// <summary>Process names / app identifiers excluded from the tunnel (split tunneling).</summary>
    public IReadOnlyList<string> SplitTunnelExclusions { get; init; } = Array.Empty<string>();
}
