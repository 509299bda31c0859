/*
 * Maps the JSON entitlements response onto defaults that describe a free plan, so a missing field
 * or a call to Free() yields plan and tier "free", one device, one seat, zero monthly bytes and no
 * features.
 */
using System.Text.Json.Serialization;

namespace TorreVik.Models;

/// <summary>
/// Response of <c>GET /v1/entitlements</c>. Feature flags and tier describe what the
/// account's plan allows.
/// </summary>
public sealed class Entitlements
{
    [JsonPropertyName("plan_id")] public string PlanId { get; set; } = "free";
    [JsonPropertyName("status")] public string Status { get; set; } = "none";
    [JsonPropertyName("active")] public bool Active { get; set; }
    [JsonPropertyName("tier")] public string Tier { get; set; } = "free";
    [JsonPropertyName("device_limit")] public int DeviceLimit { get; set; } = 1;
    [JsonPropertyName("monthly_bytes")] public long MonthlyBytes { get; set; }
    [JsonPropertyName("seats")] public int Seats { get; set; } = 1;
    [JsonPropertyName("features")] public IReadOnlyList<string> Features { get; set; } = Array.Empty<string>();

    public bool Allows(string feature) => Features.Contains(feature);
    /// <summary>
    /// A limit of zero is read as no device cap, not as zero devices allowed.
    /// </summary>
    public bool UnlimitedDevices => DeviceLimit == 0;

    public static Entitlements Free() => new();
}
