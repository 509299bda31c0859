/*
 * Tests the Servers and Settings view models and the settings they share through one
 * InMemorySettingsStore, using a three-server catalogue served by FakeHandler. It covers how
 * settings become tunnel options, search and favourite ordering, persistence across view models
 * and instances, the empty account state after a refused session, and that every string resource
 * resolves to text.
 */
using System.Net;
using System.Reflection;
using TorreVik.Models;
using TorreVik.Resources.Strings;
using TorreVik.Services;
using TorreVik.ViewModels;

namespace TorreVik.Tests;

public sealed class ScreenTests
{
    private const string Catalogue = """
        {"servers":[{"id":"no-osl","city":"Oslo","country":"Norway","load_pct":50},
                    {"id":"de-ber","city":"Berlin","country":"Germany","load_pct":10},
                    {"id":"no-bgo","city":"Bergen","country":"Norway","load_pct":30}]}
        """;

    [Fact]
    public void Tunnel_options_take_exclusions_only_with_split_tunnel_and_parse_the_protocol()
    {
        // SplitTunnel is off here, so the exclusion list is dropped; the protocol match ignores
        // case.
        var settings = new AppSettings { SplitTunnelExclusions = ["browser"], PreferredProtocol = "OPENVPN" };
        Assert.Empty(settings.ToTunnelOptions().SplitTunnelExclusions);
        Assert.Equal(TunnelProtocol.OpenVpn, settings.ToTunnelOptions().PreferredProtocol);

        settings.SplitTunnel = true;
        // An unknown protocol name falls back to Auto.
        settings.PreferredProtocol = "ikev2";
        Assert.Equal(["browser"], settings.ToTunnelOptions().SplitTunnelExclusions);
        Assert.Equal(TunnelProtocol.Auto, settings.ToTunnelOptions().PreferredProtocol);
    }

    [Fact]
    public async Task Servers_search_filters_and_a_persisted_favourite_comes_first()
    {
        var store = new InMemorySettingsStore();
        var client = FakeHandler.Client(new FakeHandler(_ => FakeHandler.Reply(Catalogue)));
        var servers = new ServersViewModel(client, store);
        await servers.LoadCommand.ExecuteAsync(null);

        // Search ignores the spaces around the text and its case; both Norway servers remain,
        // Bergen at 30 percent load before Oslo at 50.
        servers.SearchText = " NORWAY ";
        Assert.Equal(["no-bgo", "no-osl"], servers.VisibleServers.Select(s => s.Id));

        // Index 1 is no-osl; once it is a favourite it leads the full list ahead of de-ber and
        // no-bgo, which keep their load order.
        servers.ToggleFavoriteCommand.Execute(servers.VisibleServers[1]);
        servers.SearchText = "";
        Assert.Equal(["no-osl", "de-ber", "no-bgo"], servers.VisibleServers.Select(s => s.Id));

        // A new view model over the same store still puts the favourite first.
        var reopened = new ServersViewModel(client, store);
        await reopened.LoadCommand.ExecuteAsync(null);
        Assert.Equal("no-osl", reopened.VisibleServers[0].Id);
    }

    [Fact]
    public async Task A_settings_toggle_persists_and_keeps_a_favourite_added_on_the_servers_screen()
    {
        var store = new InMemorySettingsStore();
        var client = FakeHandler.Client(new FakeHandler(_ => FakeHandler.Reply(Catalogue)));
        var settings = new SettingsViewModel(store, client);
        var servers = new ServersViewModel(client, store);
        await servers.LoadCommand.ExecuteAsync(null);

        // With no search the least-loaded de-ber is first.
        servers.ToggleFavoriteCommand.Execute(servers.VisibleServers[0]);
        settings.KillSwitch = false;

        Assert.False(store.Load().KillSwitch);
        // The favourite written by the Servers view model survives the Settings save to the shared
        // store.
        Assert.Equal(["de-ber"], store.Load().Favorites);
    }

    [Fact]
    public async Task Account_signals_a_refused_session_and_shows_no_plan()
    {
        var client = FakeHandler.Client(new FakeHandler(_ => FakeHandler.Reply("""{"error":"unauthorized"}""", HttpStatusCode.Unauthorized)));
        var settings = new SettingsViewModel(new InMemorySettingsStore(), client);

        var error = await Assert.ThrowsAsync<ApiException>(() => settings.LoadAccountAsync());

        Assert.True(error.IsUnauthorized);
        Assert.Equal(("", "", 0), (settings.PlanName, settings.SubscriptionStatus, settings.DeviceLimit));
    }

    [Fact]
    public void Every_resource_key_gives_english_text_not_the_key()
    {
        Assert.Equal("Connected", AppResources.Status_Connected);
        foreach (var property in typeof(AppResources).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)))
        {
            Assert.NotEqual(property.Name, property.GetValue(null));
        }
    }
}
