/*
 * Mirrors the VPN service's state into an observable State, from which the status text, button
 * label, busy flag and active protocol are derived and re-announced on every change. The toggle
 * command first makes sure a server is chosen, taking the first one from the control plane when
 * none is set. It then disconnects if the tunnel is active or still connecting, or otherwise
 * connects using options built from saved settings. Stats change only through RefreshStats or a
 * disconnect.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorreVik.Models;
using TorreVik.Resources.Strings;
using TorreVik.Services;

namespace TorreVik.ViewModels;

/// <summary>
/// Drives the Connect screen: one-tap connect/disconnect plus live status.
/// </summary>
public sealed partial class ConnectViewModel : ObservableObject
{
    private readonly IVpnService _vpn;
    private readonly IControlPlaneClient _control;
    private readonly ISettingsStore _settings;

    [ObservableProperty] private VpnServer? _selectedServer;
    [ObservableProperty] private ConnectionState _state;
    [ObservableProperty] private TunnelStats _stats = TunnelStats.Empty;

    public ConnectViewModel(IVpnService vpn, IControlPlaneClient control, ISettingsStore settings)
    {
        _vpn = vpn;
        _control = control;
        _settings = settings;
        // Seeded from the service so the screen shows the current state before the first
        // StateChanged event arrives.
        _state = vpn.State;
        _vpn.StateChanged += (_, s) => State = s;
    }

    public TunnelProtocol ActiveProtocol => _vpn.ActiveProtocol;

    public string StatusLabel => State switch
    {
        ConnectionState.Connected => AppResources.Status_Connected,
        ConnectionState.Connecting => AppResources.Status_Connecting,
        ConnectionState.Reconnecting => AppResources.Status_Reconnecting,
        ConnectionState.Disconnecting => AppResources.Status_Disconnecting,
        ConnectionState.Error => AppResources.Status_Error,
        _ => AppResources.Status_Disconnected,
    };

    /// <summary>
    /// Connecting also shows Disconnect, so a tap while a connection is starting tears it down
    /// instead of starting another.
    /// </summary>
    public string ActionLabel => ConnectionStateMachine.IsActive(State) || State == ConnectionState.Connecting
        ? AppResources.Action_Disconnect
        : AppResources.Action_Connect;

    public bool IsBusy => State is ConnectionState.Connecting or ConnectionState.Disconnecting;

    public async Task EnsureServerAsync()
    {
        if (SelectedServer is not null) return;
        var servers = await _control.GetServersAsync();
        SelectedServer = servers.FirstOrDefault();
    }

    public void RefreshStats() => Stats = _vpn.Poll();

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ToggleAsync()
    {
        await EnsureServerAsync();
        // An empty server list from the control plane leaves the toggle doing nothing.
        if (SelectedServer is null) return;

        if (ConnectionStateMachine.IsActive(State) || State == ConnectionState.Connecting)
        {
            await _vpn.DisconnectAsync();
            Stats = TunnelStats.Empty;
            return;
        }

        var options = _settings.Load().ToTunnelOptions();
        await _vpn.ConnectAsync(SelectedServer, options);
    }

    /// <summary>
    /// The derived properties raise no notifications of their own, so without these calls bindings
    /// would keep stale text.
    /// </summary>
    partial void OnStateChanged(ConnectionState value)
    {
        OnPropertyChanged(nameof(StatusLabel));
        OnPropertyChanged(nameof(ActionLabel));
        OnPropertyChanged(nameof(IsBusy));
        OnPropertyChanged(nameof(ActiveProtocol));
    }
}
