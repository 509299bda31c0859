using TorreVik.Models;

namespace TorreVik.Services;

/// <summary>
/// The platform tunnel that this client drives; <see cref="VpnService"/> is its only caller.
/// </summary>
public interface IVpnEngine
{
    /// <summary>What the tunnel reports later on its own: ConnectionLost, Established or Fail.</summary>
    event EventHandler<ConnectionEvent>? Reported;

    /// <summary>Starts a tunnel to the server and answers the protocol it used.</summary>
    Task<TunnelProtocol> StartAsync(VpnServer server, TunnelOptions options);

    Task StopAsync();

    TunnelStats ReadStats();
}
