// Stand-in for the TorreVik control plane (sign-in, billing, device registry, server catalogue),
// which can't be had here. It serves the routes that ControlPlaneClient calls, from two JSON files
// beside it (settings AccountsFile and ServersFile), and keeps tokens and devices in memory for
// the run. Billing is not rebuilt: every account is on the unpaid free plan.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

var app = WebApplication.CreateBuilder(args).Build();

string DataFile(string key, string name) => app.Configuration[key] ?? Path.Combine(AppContext.BaseDirectory, name);
var accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(DataFile("AccountsFile", "accounts.json")), JsonSerializerOptions.Web)!;
var servers = JsonNode.Parse(File.ReadAllText(DataFile("ServersFile", "servers.json")));

var free = new { plan_id = "free", status = "none", active = false, tier = "free", device_limit = 1, features = Array.Empty<string>() };
var emailByAccess = new ConcurrentDictionary<string, string>();
var accessByRefresh = new ConcurrentDictionary<string, string>();
var devices = new ConcurrentDictionary<string, List<Device>>(StringComparer.OrdinalIgnoreCase);

IResult Error(int status, string code) => Results.Json(new { error = code }, statusCode: status);

IResult Issue(string email)
{
    var access = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    var refresh = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    emailByAccess[access] = email;
    accessByRefresh[refresh] = access;
    return Results.Json(new { access_token = access, refresh_token = refresh, expires_in = 3600 });
}

string? SignedIn(HttpRequest request) =>
    request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") &&
    emailByAccess.TryGetValue(header["Bearer ".Length..], out var email) ? email : null;

app.MapPost("/v1/auth/login", (Account body) =>
{
    var account = accounts.FirstOrDefault(a =>
        string.Equals(a.Email, body.Email, StringComparison.OrdinalIgnoreCase) && a.Password == body.Password);
    if (account is null) return Error(401, "invalid_credentials");
    if (!string.IsNullOrEmpty(account.MfaCode))
    {
        if (string.IsNullOrEmpty(body.MfaCode)) return Error(401, "mfa_required");
        if (body.MfaCode != account.MfaCode) return Error(401, "invalid_mfa_code");
    }
    return Issue(account.Email);
});

app.MapPost("/v1/auth/refresh", (RefreshBody body) =>
{
    // The old pair stops working once it is replaced.
    if (body.RefreshToken is null || !accessByRefresh.TryRemove(body.RefreshToken, out var access) ||
        !emailByAccess.TryRemove(access, out var email))
    {
        return Error(401, "invalid_refresh_token");
    }
    return Issue(email);
});

var api = app.MapGroup("/v1").AddEndpointFilter(async (context, next) =>
    SignedIn(context.HttpContext.Request) is null ? Error(401, "unauthorized") : await next(context));

api.MapGet("/servers", () => Results.Json(new { servers }));
api.MapGet("/entitlements", () => Results.Json(free));
api.MapGet("/subscription", () => Results.Json(new { subscription = (object?)null }));

api.MapGet("/devices", (HttpRequest request) =>
{
    var list = devices.GetOrAdd(SignedIn(request)!, _ => new());
    lock (list) return Results.Json(new { devices = list.ToList() });
});

api.MapPost("/devices", (HttpRequest request, DeviceBody body) =>
{
    var list = devices.GetOrAdd(SignedIn(request)!, _ => new());
    lock (list)
    {
        if (free.device_limit > 0 && list.Count(d => !d.Revoked) >= free.device_limit)
        {
            return Error(403, "device_limit_reached");
        }
        var device = new Device(Guid.NewGuid().ToString("N"), body.Name, body.Platform, false);
        list.Add(device);
        return Results.Json(device);
    }
});

app.Run();

record Account(string Email, string Password, [property: JsonPropertyName("mfa_code")] string? MfaCode);
record RefreshBody([property: JsonPropertyName("refresh_token")] string? RefreshToken);
record DeviceBody(string Name, string Platform);
record Device(string Id, string Name, string Platform, bool Revoked);
