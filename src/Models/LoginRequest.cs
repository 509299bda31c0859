using System.Text.Json.Serialization;

namespace TorreVik.Models;

/// <summary>
/// Request body for <c>POST /v1/auth/login</c>. <see cref="MfaCode"/> is an
/// optional MFA code.
/// </summary>
public sealed class LoginRequest
{
    [JsonPropertyName("email")] public string Email { get; set; } = "";
    [JsonPropertyName("password")] public string Password { get; set; } = "";
    /// <summary>
    /// Null when no MFA code is given; with default serializer options it is still written as null.
    /// </summary>
    [JsonPropertyName("mfa_code")] public string? MfaCode { get; set; }
}
