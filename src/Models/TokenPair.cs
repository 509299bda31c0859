using System.Text.Json.Serialization;

namespace TorreVik.Models;

/// <summary>
/// Control-plane auth tokens from <c>POST /v1/auth/login</c> and <c>/v1/auth/refresh</c>.
/// The access token goes in <c>Authorization: Bearer …</c>; both tokens are kept
/// by <see cref="Services.ITokenStore"/>.
/// </summary>
public sealed class TokenPair
{
    [JsonPropertyName("access_token")] public string AccessToken { get; set; } = "";
    [JsonPropertyName("refresh_token")] public string RefreshToken { get; set; } = "";
    /// <summary>
    /// Lifetime in seconds as sent by the server; zero when the field is absent.
    /// </summary>
    [JsonPropertyName("expires_in")] public long ExpiresInSeconds { get; set; }

    /// <summary>
    /// Only the access token decides validity; an empty refresh token or zero expiry still passes.
    /// </summary>
    public bool IsValid => !string.IsNullOrEmpty(AccessToken);
}
