/*
 * Encodes the VPN connection lifecycle as a fixed table of allowed (state, event) pairs and their
 * next state. Callers ask Next for the resulting state, or CanApply to test an event first. Any
 * pair not in the table is rejected rather than changing the state. IsActive counts only Connected
 * and Reconnecting, so Connecting is not shown as active.
 */
using TorreVik.Models;

namespace TorreVik.Services;

/// <summary>Pure-logic VPN state machine. The UI reduces connection events through this.</summary>
public static class ConnectionStateMachine
{
    /// <summary>
    /// Error with BeginDisconnect goes straight to Disconnected, skipping Disconnecting. Connecting
    /// has no ConnectionLost entry, so a drop before the tunnel is established has to arrive as
    /// Fail.
    /// </summary>
    private static readonly Dictionary<(ConnectionState State, ConnectionEvent Event), ConnectionState> Transitions = new()
    {
        [(ConnectionState.Disconnected, ConnectionEvent.BeginConnect)] = ConnectionState.Connecting,
        [(ConnectionState.Connecting, ConnectionEvent.Established)] = ConnectionState.Connected,
        [(ConnectionState.Connecting, ConnectionEvent.Fail)] = ConnectionState.Error,
        [(ConnectionState.Connecting, ConnectionEvent.BeginDisconnect)] = ConnectionState.Disconnecting,
        [(ConnectionState.Connected, ConnectionEvent.ConnectionLost)] = ConnectionState.Reconnecting,
        [(ConnectionState.Connected, ConnectionEvent.BeginDisconnect)] = ConnectionState.Disconnecting,
        [(ConnectionState.Reconnecting, ConnectionEvent.Established)] = ConnectionState.Connected,
        [(ConnectionState.Reconnecting, ConnectionEvent.Fail)] = ConnectionState.Error,
        [(ConnectionState.Reconnecting, ConnectionEvent.BeginDisconnect)] = ConnectionState.Disconnecting,
        [(ConnectionState.Disconnecting, ConnectionEvent.Disconnected)] = ConnectionState.Disconnected,
        [(ConnectionState.Error, ConnectionEvent.BeginConnect)] = ConnectionState.Connecting,
        [(ConnectionState.Error, ConnectionEvent.BeginDisconnect)] = ConnectionState.Disconnected,
    };

    /// <summary>Next state for an event, or null if the transition is not allowed.</summary>
    public static ConnectionState? Next(ConnectionState from, ConnectionEvent ev) =>
        Transitions.TryGetValue((from, ev), out var next) ? next : null;

    /// <summary>
    /// Uses the same lookup as Next but returns only whether the pair exists; for example,
    /// Disconnected with Established returns false.
    /// </summary>
    public static bool CanApply(ConnectionState from, ConnectionEvent ev) => Transitions.ContainsKey((from, ev));

    /// <summary>True when the UI should show an active tunnel (connected or trying to be).</summary>
    public static bool IsActive(ConnectionState state) =>
        state is ConnectionState.Connected or ConnectionState.Reconnecting;
}
