namespace TorreVik.Models;

/// <summary>
/// Live figures of the tunnel shown on the Connect screen.
/// </summary>
public sealed record TunnelStats(int PingMs, long DownloadBytes, long UploadBytes, TimeSpan Duration)
{
    /// <summary>All zero: no tunnel is up.</summary>
    public static TunnelStats Empty { get; } = new(0, 0, 0, TimeSpan.Zero);
}
