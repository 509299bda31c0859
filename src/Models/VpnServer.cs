/*
 * Maps one server of the catalogue JSON by its snake_case names; a field the JSON lacks keeps its
 * default, empty text or zero load.
 */
using System.Text.Json.Serialization;

namespace TorreVik.Models;

/// <summary>
/// One entry of the <c>GET /v1/servers</c> catalogue.
/// </summary>
public sealed class VpnServer
{
    [JsonPropertyName("id")] public string Id { get; set; } = "";
    [JsonPropertyName("city")] public string City { get; set; } = "";
    [JsonPropertyName("country")] public string Country { get; set; } = "";
    [JsonPropertyName("region")] public string Region { get; set; } = "";
    [JsonPropertyName("load_pct")] public int LoadPct { get; set; }
}
