namespace TorreVik.Models;

/// <summary>
/// States of the VPN connection, reduced by <see cref="Services.ConnectionStateMachine"/>.
/// </summary>
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Reconnecting,
    Disconnecting,
    Error,
}

/// <summary>
/// What happens to the connection; each event moves the state machine on or is refused.
/// </summary>
public enum ConnectionEvent
{
    BeginConnect,
    Established,
    Fail,
    BeginDisconnect,
    ConnectionLost,
    Disconnected,
}
