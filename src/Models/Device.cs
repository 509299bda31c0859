using System.Text.Json.Serialization;

namespace TorreVik.Models;

/// <summary>
/// One row of <c>GET /v1/devices</c>, also returned when registering a device.
/// </summary>
public sealed class Device
{
    /// <summary>
    /// Wire names here are PascalCase, unlike the snake_case used by the other models, and must
    /// match exactly under case-sensitive options.
    /// </summary>
    [JsonPropertyName("ID")] public string Id { get; set; } = "";
    [JsonPropertyName("Name")] public string Name { get; set; } = "";
    [JsonPropertyName("Platform")] public string Platform { get; set; } = "";
    [JsonPropertyName("Revoked")] public bool Revoked { get; set; }
}
