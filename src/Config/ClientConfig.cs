namespace TorreVik.Config;

/// <summary>
/// Connection settings for <see cref="Services.ControlPlaneClient"/>. The start sets the URL.
/// </summary>
public sealed class ClientConfig
{
    public string ApiBaseUrl { get; set; } = "";
    public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(30);
}
