using System.Text.Json.Serialization;

namespace TorreVik.Models;

/// <summary>
/// The <c>subscription</c> of <c>GET /v1/subscription</c>; null when the account has none.
/// </summary>
public sealed class Subscription
{
    [JsonPropertyName("status")] public string Status { get; set; } = "";
}
