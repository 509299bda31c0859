/*
 * Tests the connection path from the state machine through VpnService to the Connect view model.
 * TestEngine plays the platform tunnel and is driven by hand: StartError makes StartAsync fail,
 * Report raises engine events, and its fixed stats let Poll be compared by value. Each test gets a
 * fresh engine and service, and every state the service announces is recorded in order, so the
 * assertions check the exact sequence of transitions.
 */
using TorreVik.Models;
using TorreVik.Services;
using TorreVik.ViewModels;

namespace TorreVik.Tests;

/// <summary>The test's own tunnel: answers OpenVpn, or throws what StartError holds.</summary>
public sealed class TestEngine : IVpnEngine
{
    public event EventHandler<ConnectionEvent>? Reported;
    public Exception? StartError { get; set; }
    public VpnServer? Server { get; private set; }
    public TunnelOptions? Options { get; private set; }
    public bool Stopped { get; private set; }
    /// <summary>
    /// Fixed figures, so a test can tell engine stats from TunnelStats.Empty.
    /// </summary>
    public TunnelStats Stats { get; } = new(20, 1000, 500, TimeSpan.FromSeconds(3));

    public Task<TunnelProtocol> StartAsync(VpnServer server, TunnelOptions options)
    {
        (Server, Options) = (server, options);
        // The error is returned inside a faulted task, so it surfaces when VpnService awaits the
        // start, inside its catch.
        return StartError is null ? Task.FromResult(TunnelProtocol.OpenVpn) : Task.FromException<TunnelProtocol>(StartError);
    }

    public Task StopAsync()
    {
        Stopped = true;
        return Task.CompletedTask;
    }

    public TunnelStats ReadStats() => Stats;
    public void Report(ConnectionEvent ev) => Reported?.Invoke(this, ev);
}

public sealed class ConnectionTests
{
    private readonly TestEngine _engine = new();
    private readonly VpnService _vpn;
    private readonly List<ConnectionState> _seen = new();

    public ConnectionTests()
    {
        _vpn = new VpnService(_engine);
        // StateChanged fires only for accepted events, so _seen holds just the transitions that
        // happened.
        _vpn.StateChanged += (_, s) => _seen.Add(s);
    }

    /// <summary>
    /// The third row: Established before any connect has begun is refused, so Next gives null and
    /// CanApply false.
    /// </summary>
    [Theory]
    [InlineData(ConnectionState.Disconnected, ConnectionEvent.BeginConnect, ConnectionState.Connecting)]
    [InlineData(ConnectionState.Error, ConnectionEvent.BeginDisconnect, ConnectionState.Disconnected)]
    [InlineData(ConnectionState.Disconnected, ConnectionEvent.Established, null)]
    public void The_state_machine_allows_only_listed_transitions(ConnectionState from, ConnectionEvent ev, ConnectionState? expected)
    {
        Assert.Equal(expected, ConnectionStateMachine.Next(from, ev));
        Assert.Equal(expected is not null, ConnectionStateMachine.CanApply(from, ev));
    }

    [Fact]
    public void Only_connected_and_reconnecting_are_active() =>
        Assert.Equal([ConnectionState.Connected, ConnectionState.Reconnecting], Enum.GetValues<ConnectionState>().Where(ConnectionStateMachine.IsActive));

    [Fact]
    public async Task Connect_goes_connecting_then_connected_with_the_engines_protocol()
    {
        // Disconnected is not active, so Poll skips the engine.
        Assert.Equal(TunnelStats.Empty, _vpn.Poll());

        await _vpn.ConnectAsync(new VpnServer { Id = "se-1" }, TunnelOptions.Default);

        Assert.Equal([ConnectionState.Connecting, ConnectionState.Connected], _seen);
        Assert.Equal(TunnelProtocol.OpenVpn, _vpn.ActiveProtocol);
        Assert.Equal(_engine.Stats, _vpn.Poll());
    }

    [Fact]
    public async Task A_start_that_throws_ends_in_error()
    {
        _engine.StartError = new IOException("no tunnel");

        await _vpn.ConnectAsync(new VpnServer(), TunnelOptions.Default);

        Assert.Equal([ConnectionState.Connecting, ConnectionState.Error], _seen);
    }

    [Fact]
    public async Task Disconnect_stops_the_engine_and_ends_disconnected()
    {
        await _vpn.ConnectAsync(new VpnServer(), TunnelOptions.Default);
        // Cleared so only the disconnect transitions are checked.
        _seen.Clear();

        await _vpn.DisconnectAsync();

        Assert.Equal([ConnectionState.Disconnecting, ConnectionState.Disconnected], _seen);
        Assert.True(_engine.Stopped);
        Assert.Equal(TunnelStats.Empty, _vpn.Poll());
    }

    [Fact]
    public async Task A_reported_loss_reconnects_and_a_refused_report_changes_nothing()
    {
        await _vpn.ConnectAsync(new VpnServer(), TunnelOptions.Default);
        _seen.Clear();

        // Traced: Connected plus ConnectionLost gives Reconnecting, Established brings it back to
        // Connected, and the second Established is refused there, so it adds nothing to _seen.
        _engine.Report(ConnectionEvent.ConnectionLost);
        _engine.Report(ConnectionEvent.Established);
        _engine.Report(ConnectionEvent.Established);

        Assert.Equal([ConnectionState.Reconnecting, ConnectionState.Connected], _seen);
    }

    [Fact]
    public async Task Toggle_connects_with_the_stored_options_and_toggles_back_off()
    {
        var store = new InMemorySettingsStore();
        store.Save(new AppSettings { KillSwitch = false, PreferredProtocol = "wireguard" });
        var picked = new VpnServer { Id = "jp-1" };
        // The handler throws on every request; the server is picked beforehand, so the toggle is
        // expected to reach only the engine.
        var connect = new ConnectViewModel(_vpn, FakeHandler.Client(new FakeHandler(_ => throw new InvalidOperationException())), store)
        {
            SelectedServer = picked,
        };

        await connect.ToggleCommand.ExecuteAsync(null);
        connect.RefreshStats();

        Assert.Same(picked, _engine.Server);
        // The stored text wireguard is parsed to WireGuard and the switched-off kill switch is
        // passed on.
        Assert.Equal((false, TunnelProtocol.WireGuard), (_engine.Options!.KillSwitch, _engine.Options.PreferredProtocol));
        Assert.Equal(("Connected", "Disconnect"), (connect.StatusLabel, connect.ActionLabel));
        Assert.Equal(_engine.Stats, connect.Stats);

        await connect.ToggleCommand.ExecuteAsync(null);

        Assert.Equal(("Disconnected", TunnelStats.Empty), (connect.StatusLabel, connect.Stats));
    }

    [Fact]
    public async Task Toggle_with_an_empty_catalogue_does_nothing()
    {
        // No server is picked and the catalogue answers an empty list, so there is nothing to
        // connect to.
        var client = FakeHandler.Client(new FakeHandler(_ => FakeHandler.Reply("""{"servers":[]}""")));
        var connect = new ConnectViewModel(_vpn, client, new InMemorySettingsStore());

        await connect.ToggleCommand.ExecuteAsync(null);

        Assert.Null(_engine.Server);
        // Not even Connecting is announced: the service never began a connection.
        Assert.Empty(_seen);
    }
}
