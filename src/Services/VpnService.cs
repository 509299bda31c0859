using TorreVik.Models;

namespace TorreVik.Services;

/// <summary>
/// Connects and disconnects over an <see cref="IVpnEngine"/>. Every state change, the engine's own
/// reports included, goes through <see cref="ConnectionStateMachine"/>; a refused event changes
/// nothing.
/// </summary>
public sealed class VpnService : IVpnService
{
    private readonly IVpnEngine _engine;

    public VpnService(IVpnEngine engine)
    {
        _engine = engine;
        _engine.Reported += (_, ev) => Apply(ev);
    }

    public ConnectionState State { get; private set; }
    public event EventHandler<ConnectionState>? StateChanged;
    public TunnelProtocol ActiveProtocol { get; private set; }

    /// <summary>The engine's figures while the tunnel is up, else all zero.</summary>
    public TunnelStats Poll() => ConnectionStateMachine.IsActive(State) ? _engine.ReadStats() : TunnelStats.Empty;

    public async Task ConnectAsync(VpnServer server, TunnelOptions options)
    {
        if (!Apply(ConnectionEvent.BeginConnect)) return;
        TunnelProtocol protocol;
        try
        {
            protocol = await _engine.StartAsync(server, options);
        }
        catch (Exception)
        {
            Apply(ConnectionEvent.Fail);
            return;
        }
        ActiveProtocol = protocol;
        Apply(ConnectionEvent.Established);
    }

    public async Task DisconnectAsync()
    {
        if (!Apply(ConnectionEvent.BeginDisconnect)) return;
        await _engine.StopAsync();
        Apply(ConnectionEvent.Disconnected);
    }

    private bool Apply(ConnectionEvent ev)
    {
        if (ConnectionStateMachine.Next(State, ev) is not { } next) return false;
        State = next;
        StateChanged?.Invoke(this, next);
        return true;
    }
}
