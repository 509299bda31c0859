/*
 * Declares the four seams between the view models and the outside: token keeping, settings
 * persistence, control-plane calls and the VPN connection; the tests fill them with in-memory
 * stores and a client over a fake HTTP handler.
 */
using TorreVik.Models;

namespace TorreVik.Services;

/// <summary>Keeps the control-plane tokens.</summary>
public interface ITokenStore
{
    string? AccessToken { get; }
    string? RefreshToken { get; }
    void Save(string accessToken, string refreshToken);
    void Clear();
}

/// <summary>Loads and saves <see cref="AppSettings"/>.</summary>
public interface ISettingsStore
{
    AppSettings Load();
    void Save(AppSettings settings);
}

/// <summary>The control plane as the view models see it.</summary>
public interface IControlPlaneClient
{
    bool IsAuthenticated { get; }
    /// <summary>
    /// With ControlPlaneClient a null mfaCode is left out of the request body, and a refused login
    /// stores no tokens.
    /// </summary>
    Task<TokenPair> LoginAsync(string email, string password, string? mfaCode = null, CancellationToken ct = default);
    Task<TokenPair> RefreshAsync(CancellationToken ct = default);
    void Logout();
    Task<IReadOnlyList<VpnServer>> GetServersAsync(CancellationToken ct = default);
    Task<Subscription?> GetSubscriptionAsync(CancellationToken ct = default);
    Task<Entitlements> GetEntitlementsAsync(CancellationToken ct = default);
    Task<IReadOnlyList<Device>> GetDevicesAsync(CancellationToken ct = default);
    Task<Device> RegisterDeviceAsync(string name, string platform, CancellationToken ct = default);
}

/// <summary>The VPN connection as the Connect screen drives it.</summary>
public interface IVpnService
{
    ConnectionState State { get; }
    event EventHandler<ConnectionState>? StateChanged;
    TunnelProtocol ActiveProtocol { get; }
    /// <summary>
    /// In VpnService this gives TunnelStats.Empty unless the state is Connected or Reconnecting.
    /// </summary>
    TunnelStats Poll();
    Task ConnectAsync(VpnServer server, TunnelOptions options);
    Task DisconnectAsync();
}
