/*
 * Tests ControlPlaneClient against FakeHandler, which records every request with its body and
 * answers through a function the test supplies. Client builds a client on it with a token store
 * already holding access-1 and refresh-1 unless a store is passed, so tests can check the bearer
 * header, the JSON sent, the parsed replies, how error bodies become ApiException, and that a
 * refresh with no tokens sends nothing.
 */
using System.Net;
using TorreVik.Config;
using TorreVik.Services;

namespace TorreVik.Tests;

/// <summary>Answers every request through the test's function and keeps what was sent.</summary>
public sealed class FakeHandler(Func<HttpRequestMessage, HttpResponseMessage> respond) : HttpMessageHandler
{
    public List<(HttpRequestMessage Request, string? Body)> Sent { get; } = new();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // The body is read before the reply is made, so Sent keeps it as text for comparison.
        Sent.Add((request, request.Content is null ? null : await request.Content.ReadAsStringAsync(ct)));
        return respond(request);
    }

    public static HttpResponseMessage Reply(string body, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(body) };

    /// <summary>A client over this handler with a signed-in token store.</summary>
    public static ControlPlaneClient Client(FakeHandler handler, InMemoryTokenStore? tokens = null)
    {
        // A store passed in is used as given, empty ones included.
        if (tokens is null) (tokens = new()).Save("access-1", "refresh-1");
        return new ControlPlaneClient(new HttpClient(handler), new ClientConfig { ApiBaseUrl = "http://control.test" }, tokens);
    }
}

public sealed class ControlPlaneClientTests
{
    [Fact]
    public async Task Login_sends_snake_case_without_mfa_code_and_stores_the_tokens()
    {
        var handler = new FakeHandler(_ => FakeHandler.Reply("""{"access_token":"a2","refresh_token":"r2","expires_in":60}"""));
        var tokens = new InMemoryTokenStore();

        var pair = await FakeHandler.Client(handler, tokens).LoginAsync("me@example.test", "pw");

        var (request, body) = Assert.Single(handler.Sent);
        Assert.Equal("/v1/auth/login", request.RequestUri!.AbsolutePath);
        Assert.Null(request.Headers.Authorization);
        // No mfa_code key appears when no code is given.
        Assert.Equal("""{"email":"me@example.test","password":"pw"}""", body);
        Assert.Equal(60, pair.ExpiresInSeconds);
        Assert.Equal(("a2", "r2"), (tokens.AccessToken, tokens.RefreshToken));
    }

    [Fact]
    public async Task Error_bodies_become_ApiExceptions_and_a_failed_login_keeps_no_tokens()
    {
        var tokens = new InMemoryTokenStore();
        var mfa = new FakeHandler(_ => FakeHandler.Reply("""{"error":"mfa_required"}""", HttpStatusCode.Unauthorized));
        var ex = await Assert.ThrowsAsync<ApiException>(() => FakeHandler.Client(mfa, tokens).LoginAsync("me@example.test", "pw"));
        // mfa_required on a 401 makes both flags true, and the empty store stays empty.
        Assert.True(ex.IsMfaRequired && ex.IsUnauthorized);
        Assert.Null(tokens.AccessToken);

        var down = new FakeHandler(_ => FakeHandler.Reply("Service Unavailable", HttpStatusCode.ServiceUnavailable));
        ex = await Assert.ThrowsAsync<ApiException>(() => FakeHandler.Client(down).GetServersAsync());
        // A body that is not JSON gives no error code, and the message is built from the status.
        Assert.Equal((503, null, "request failed with 503"), (ex.StatusCode, ex.ErrorCode, ex.Message));
    }

    [Fact]
    public async Task Servers_come_least_loaded_first_and_carry_the_bearer_token()
    {
        var handler = new FakeHandler(_ => FakeHandler.Reply(
            """{"servers":[{"id":"a","load_pct":70},{"id":"b","load_pct":5},{"id":"c","load_pct":40}]}"""));

        var servers = await FakeHandler.Client(handler).GetServersAsync();

        // Ordered by load_pct ascending: 5, 40, 70 gives b, c, a.
        Assert.Equal(["b", "c", "a"], servers.Select(s => s.Id));
        Assert.Equal("Bearer access-1", handler.Sent[0].Request.Headers.Authorization!.ToString());
    }

    [Fact]
    public async Task An_empty_entitlements_body_gives_the_free_plan()
    {
        // An empty body still yields an Entitlements object: plan free, one device, not active.
        var entitlements = await FakeHandler.Client(new FakeHandler(_ => FakeHandler.Reply(""))).GetEntitlementsAsync();

        Assert.Equal(("free", 1, false), (entitlements.PlanId, entitlements.DeviceLimit, entitlements.Active));
    }

    [Fact]
    public async Task Refresh_with_nothing_stored_fails_with_401_before_any_request()
    {
        // Any request would throw, and Sent staying empty shows the 401 is raised before sending.
        var handler = new FakeHandler(_ => throw new InvalidOperationException("no request expected"));

        var ex = await Assert.ThrowsAsync<ApiException>(() => FakeHandler.Client(handler, new InMemoryTokenStore()).RefreshAsync());

        Assert.Equal(401, ex.StatusCode);
        Assert.Empty(handler.Sent);
    }
}
