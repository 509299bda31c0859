/*
 * Sends typed requests to the control plane's JSON endpoints through one private SendAsync, which
 * serializes the body, adds the stored bearer token when asked, and turns network failures,
 * timeouts and non-success statuses into ApiException. LoginAsync and RefreshAsync write the new
 * token pair to the shared token store, which authenticated calls read on each request. An empty
 * response body comes back as null, and each public method picks its own fallback: an empty list,
 * null, free entitlements, or an exception.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using TorreVik.Config;
using TorreVik.Models;

namespace TorreVik.Services;

/// <summary>
/// Thin HTTPS client for the TORREVIK control plane. The typed methods mirror the control
/// plane's contract (auth, servers, subscription, entitlements, devices); envelope shapes
/// (<c>{servers:[…]}</c>) are unwrapped here so callers see plain models, and transport
/// failures surface as <see cref="ApiException"/> with the server's <c>{"error": …}</c> code.
/// </summary>
public sealed class ControlPlaneClient : IControlPlaneClient
{
    private readonly HttpClient _http;
    private readonly ITokenStore _tokens;

    public ControlPlaneClient(HttpClient http, ClientConfig config, ITokenStore tokens)
    {
        _http = http;
        _tokens = tokens;

        if (_http.BaseAddress is null)
        {
            _http.BaseAddress = new Uri(config.ApiBaseUrl);
        }
        // Set on every construction, even for an injected client; HttpClient rejects a Timeout
        // change after its first request.
        _http.Timeout = config.RequestTimeout;
    }

    public bool IsAuthenticated => !string.IsNullOrEmpty(_tokens.AccessToken);

    public async Task<TokenPair> LoginAsync(string email, string password, string? mfaCode = null, CancellationToken ct = default)
    {
        var request = new LoginRequest { Email = email, Password = password, MfaCode = mfaCode };
        // No bearer header is sent here; an empty body and an empty access token both end in the
        // same 500 error, and nothing is saved in either case.
        var tokens = await SendAsync<TokenPair>(HttpMethod.Post, "/v1/auth/login", request, auth: false, ct)
                     ?? throw new ApiException(500, null, "login returned no token");

        if (!tokens.IsValid)
        {
            throw new ApiException(500, null, "login returned no token");
        }
        _tokens.Save(tokens.AccessToken, tokens.RefreshToken);
        return tokens;
    }

    public async Task<TokenPair> RefreshAsync(CancellationToken ct = default)
    {
        // Only the refresh token is sent, and a missing one fails with 401 before any network
        // call; the returned pair replaces both stored tokens.
        var current = _tokens.RefreshToken;
        if (string.IsNullOrEmpty(current))
        {
            throw new ApiException(401, "no_refresh_token", "no refresh token stored");
        }
        var request = new RefreshRequest { RefreshToken = current };
        var tokens = await SendAsync<TokenPair>(HttpMethod.Post, "/v1/auth/refresh", request, auth: false, ct)
                     ?? throw new ApiException(401, "invalid_refresh_token", "refresh failed");

        if (!tokens.IsValid)
        {
            throw new ApiException(401, "invalid_refresh_token", "refresh failed");
        }
        _tokens.Save(tokens.AccessToken, tokens.RefreshToken);
        return tokens;
    }

    public void Logout() => _tokens.Clear();

    public async Task<IReadOnlyList<VpnServer>> GetServersAsync(CancellationToken ct = default)
    {
        // An empty body yields an empty list; OrderBy is stable, so servers with equal LoadPct
        // keep the order the server sent.
        var response = await SendAsync<ServersEnvelope>(HttpMethod.Get, "/v1/servers", body: null, auth: true, ct);
        // least-loaded first
        return (response?.Servers ?? new List<VpnServer>()).OrderBy(s => s.LoadPct).ToList();
    }

    public async Task<Subscription?> GetSubscriptionAsync(CancellationToken ct = default)
    {
        var response = await SendAsync<SubscriptionEnvelope>(HttpMethod.Get, "/v1/subscription", body: null, auth: true, ct);
        return response?.Subscription;
    }

    /// <summary>
    /// An empty body gives the free plan rather than null; HTTP failures still throw.
    /// </summary>
    public async Task<Entitlements> GetEntitlementsAsync(CancellationToken ct = default) =>
        await SendAsync<Entitlements>(HttpMethod.Get, "/v1/entitlements", body: null, auth: true, ct)
        ?? Entitlements.Free();

    public async Task<IReadOnlyList<Device>> GetDevicesAsync(CancellationToken ct = default)
    {
        var response = await SendAsync<DevicesEnvelope>(HttpMethod.Get, "/v1/devices", body: null, auth: true, ct);
        return response?.Devices ?? new List<Device>();
    }

    public async Task<Device> RegisterDeviceAsync(string name, string platform, CancellationToken ct = default)
    {
        var request = new DeviceRequest { Name = name, Platform = platform };
        return await SendAsync<Device>(HttpMethod.Post, "/v1/devices", request, auth: true, ct)
               ?? throw new ApiException(500, null, "device registration returned nothing");
    }

    private async Task<T?> SendAsync<T>(HttpMethod method, string path, object? body, bool auth, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(method, path);
        if (body is not null)
        {
            request.Content = JsonContent.Create(body, options: ApiJson.Options);
        }
        if (auth)
        {
            // Read on every call, so the next request uses whatever LoginAsync or RefreshAsync
            // saved last; with no token the call throws without sending anything.
            var token = _tokens.AccessToken
                        ?? throw new ApiException(401, "not_authenticated", "no access token");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        HttpResponseMessage response;
        try
        {
            // HttpClient's own timeout surfaces as TaskCanceledException while ct is not cancelled
            // and becomes a timeout error; cancellation requested through ct propagates unchanged.
            // Status 0 marks both mapped failures as having no HTTP response.
            response = await _http.SendAsync(request, ct);
        }
        catch (HttpRequestException ex)
        {
            throw new ApiException(0, "network_error", $"network error: {ex.Message}");
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new ApiException(0, "timeout", "request timed out");
        }
        // Disposes the response on every path below, including the error throw.
        using var disposeResponse = response;

        var payload = await response.Content.ReadAsStringAsync(ct);
        if (!response.IsSuccessStatusCode)
        {
            throw ToApiException(response.StatusCode, payload);
        }
        // A 204 or whitespace-only body returns default, which is null for these class types.
        if (string.IsNullOrWhiteSpace(payload))
        {
            return default;
        }
        return JsonSerializer.Deserialize<T>(payload, ApiJson.Options);
    }

    private static ApiException ToApiException(HttpStatusCode status, string payload)
    {
        // control-plane errors are {"error": "<machine code>"}; fall back to the raw status line
        string? code = null;
        try
        {
            // Example: a 403 with body {"error":"some_code"} gives status 403 and code some_code;
            // a 502 HTML page or an empty body throws JsonException here, leaving code null and
            // the message "request failed with 502".
            using var doc = JsonDocument.Parse(payload);
            // A number or object under error is ignored just like a missing one.
            if (doc.RootElement.ValueKind == JsonValueKind.Object &&
                doc.RootElement.TryGetProperty("error", out var prop) &&
                prop.ValueKind == JsonValueKind.String)
            {
                code = prop.GetString();
            }
        }
        catch (JsonException)
        {
            // body isn't JSON — keep code null
        }
        return new ApiException((int)status, code, code ?? $"request failed with {(int)status}");
    }

    // ---- wire DTOs (wire names match the control plane) ----------------------------------

    private sealed class RefreshRequest
    {
        [JsonPropertyName("refresh_token")] public string RefreshToken { get; set; } = "";
    }

    private sealed class DeviceRequest
    {
        [JsonPropertyName("name")] public string Name { get; set; } = "";
        [JsonPropertyName("platform")] public string Platform { get; set; } = "";
    }

    /// <summary>
    /// A response without the key keeps the initialized empty list; an explicit null is covered by
    /// the ?? in the calling methods.
    /// </summary>
    private sealed class ServersEnvelope
    {
        [JsonPropertyName("servers")] public List<VpnServer> Servers { get; set; } = new();
    }

    private sealed class DevicesEnvelope
    {
        [JsonPropertyName("devices")] public List<Device> Devices { get; set; } = new();
    }

    private sealed class SubscriptionEnvelope
    {
        [JsonPropertyName("subscription")] public Subscription? Subscription { get; set; }
    }
}
