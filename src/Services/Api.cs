/*
 * Holds the client's API plumbing: shared JSON options, a typed error that carries the HTTP status
 * and the server error code, and in-memory and file-backed stores for tokens and settings.
 * AppSettings is the persisted shape. Both settings stores round-trip it through JSON text, so
 * every Load hands back a newly built object. A missing or null payload yields the defaults.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using TorreVik.Models;

namespace TorreVik.Services;

/// <summary>JSON serialization settings matching the server's snake_case contract.</summary>
public static class ApiJson
{
    /// <summary>
    /// Reading matches property names regardless of case, and writing leaves out properties whose
    /// value is null.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };
}

/// <summary>Structured API error: {code, message, status}.</summary>
public sealed class ApiException : Exception
{
    public int StatusCode { get; }
    public string? ErrorCode { get; }

    /// <summary>
    /// errorCode may be null, in which case the code-based checks below all report false while
    /// StatusCode still holds the status.
    /// </summary>
    public ApiException(int statusCode, string? errorCode, string message)
        : base(message)
    {
        StatusCode = statusCode;
        ErrorCode = errorCode;
    }

    public bool IsUnauthorized => StatusCode == 401;
    public bool IsMfaRequired => ErrorCode == "mfa_required";
    public bool IsDeviceLimitReached => ErrorCode == "device_limit_reached";
}

/// <summary>
/// Holds both tokens only for the life of the process; Save always replaces the pair together and
/// Clear empties both.
/// </summary>
public sealed class InMemoryTokenStore : ITokenStore
{
    public string? AccessToken { get; private set; }
    public string? RefreshToken { get; private set; }
    public void Save(string accessToken, string refreshToken)
    {
        AccessToken = accessToken;
        RefreshToken = refreshToken;
    }
    public void Clear()
    {
        AccessToken = null;
        RefreshToken = null;
    }
}

/// <summary>Persisted client preferences.</summary>
public sealed class AppSettings
{
    [JsonPropertyName("split_tunnel")] public bool SplitTunnel { get; set; }
    /// <summary>
    /// Unlike the other toggles, the kill switch starts on when no stored value sets it, because a
    /// property missing from the JSON keeps this initializer.
    /// </summary>
    [JsonPropertyName("kill_switch")] public bool KillSwitch { get; set; } = true;
    [JsonPropertyName("auto_connect")] public bool AutoConnect { get; set; }
    [JsonPropertyName("always_on")] public bool AlwaysOn { get; set; }
    [JsonPropertyName("censorship_resistant")] public bool CensorshipResistant { get; set; }
    [JsonPropertyName("split_tunnel_exclusions")] public List<string> SplitTunnelExclusions { get; set; } = new();
    [JsonPropertyName("preferred_protocol")] public string PreferredProtocol { get; set; } = "auto";
    [JsonPropertyName("language")] public string Language { get; set; } = "";
    [JsonPropertyName("theme")] public AppTheme Theme { get; set; }
    [JsonPropertyName("favorites")] public List<string> Favorites { get; set; } = new();

    /// <summary>
    /// Exclusions reach the tunnel only while SplitTunnel is on. Turning it off sends an empty
    /// array but leaves the saved exclusions in place for when it is turned back on. The protocol
    /// string, "auto" by default, is converted by TunnelProtocolParser.
    /// </summary>
    public TunnelOptions ToTunnelOptions() => new()
    {
        CensorshipResistant = CensorshipResistant,
        KillSwitch = KillSwitch,
        PreferredProtocol = TunnelProtocolParser.Parse(PreferredProtocol),
        SplitTunnelExclusions = SplitTunnel ? SplitTunnelExclusions : Array.Empty<string>(),
    };
}

public sealed class InMemorySettingsStore : ISettingsStore
{
    private string? _json;

    public AppSettings Load() => _json is null ? new AppSettings() : JsonSerializer.Deserialize<AppSettings>(_json) ?? new AppSettings();
    public void Save(AppSettings settings) => _json = JsonSerializer.Serialize(settings);
}

/// <summary>
/// Keeps the settings as the same JSON in a file, so they survive restarts; a missing file gives
/// the defaults.
/// </summary>
public sealed class FileSettingsStore : ISettingsStore
{
    private readonly string _path;

    public FileSettingsStore(string path) => _path = path;

    public AppSettings Load() => File.Exists(_path) ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_path)) ?? new AppSettings() : new AppSettings();
    public void Save(AppSettings settings) => File.WriteAllText(_path, JsonSerializer.Serialize(settings));
}
