// Stand-in for the platform tunnel: a real one needs the operating system's VPN service, which
// this project does not rebuild. It opens no tunnel and moves no traffic.
using System.Diagnostics;
using TorreVik.Models;
using TorreVik.Services;

namespace TorreVik.Stubs;

/// <summary>
/// Keeps what it was started with and says so on standard error; its stats give the real time
/// since start, with zero ping and bytes.
/// </summary>
public sealed class StandInVpnEngine : IVpnEngine
{
    private readonly Stopwatch _uptime = new();

    /// <summary>Never raised: the stand-in's tunnel is never lost.</summary>
    public event EventHandler<ConnectionEvent>? Reported { add { } remove { } }

    public VpnServer? Server { get; private set; }
    public TunnelOptions? Options { get; private set; }

    public Task<TunnelProtocol> StartAsync(VpnServer server, TunnelOptions options)
    {
        Server = server;
        Options = options;
        var protocol = options.PreferredProtocol != TunnelProtocol.Auto ? options.PreferredProtocol
            : options.CensorshipResistant ? TunnelProtocol.OpenVpn
            : TunnelProtocol.WireGuard;
        Console.Error.WriteLine(
            $"[stand-in engine] start {server.Id}: protocol {options.PreferredProtocol} -> {protocol}, " +
            $"kill switch {options.KillSwitch}, split-tunnel exclusions [{string.Join(", ", options.SplitTunnelExclusions)}], " +
            $"censorship-resistant {options.CensorshipResistant}");
        _uptime.Restart();
        return Task.FromResult(protocol);
    }

    public Task StopAsync()
    {
        _uptime.Reset();
        return Task.CompletedTask;
    }

    public TunnelStats ReadStats() => new(0, 0, 0, _uptime.Elapsed);
}
