// The start: creates the real classes, joins the three screens and does the UI host's part, with
// one typed command a line from standard input.
using TorreVik.Config;
using TorreVik.Resources.Strings;
using TorreVik.Services;
using TorreVik.Stubs;
using TorreVik.ViewModels;

// TORREVIK_API_URL overrides the control-plane address; without it requests go to port 5080 on
// this machine.
var config = new ClientConfig { ApiBaseUrl = Environment.GetEnvironmentVariable("TORREVIK_API_URL") ?? "http://localhost:5080" };
var store = new FileSettingsStore(Environment.GetEnvironmentVariable("TORREVIK_SETTINGS") ?? "torrevik-settings.json");
var client = new ControlPlaneClient(new HttpClient(), config, new InMemoryTokenStore());
// All three view models share one client and one settings store, so a favourite, a setting or a
// sign-in made through one screen is seen by the others.
var connect = new ConnectViewModel(new VpnService(new StandInVpnEngine()), client, store);
var servers = new ServersViewModel(client, store);
var settings = new SettingsViewModel(store, client);
// The server picked on the Servers screen is the one Connect uses.
servers.PropertyChanged += (_, e) =>
{
    // Only SelectedServer is forwarded; the handler runs while the property is set, so the select
    // command can print connect.SelectedServer straight after.
    if (e.PropertyName == nameof(ServersViewModel.SelectedServer)) connect.SelectedServer = servers.SelectedServer;
};

// Printed for an unknown command or for words that fit no pattern, such as set with a bad value.
const string Usage = """
    commands:
      login EMAIL PASSWORD [MFA_CODE] | refresh | register NAME PLATFORM | devices
      servers | search [TEXT] | favorite ID | select ID
      toggle | stats
      set killswitch|splittunnel|autoconnect|alwayson|censorship on|off
      set protocol auto|wireguard|openvpn | set theme system|light|dark | set language CODE
      settings | account | signout | quit
    """;

Console.WriteLine($"{AppResources.App_Name}: type a command, or help");
while (Console.ReadLine() is { } line)
{
    // Runs of spaces count as one separator, so no pattern below sees an empty word.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Only the lone word quit stops; quit with more words reaches Run, matches nothing and prints
    // the usage.
    if (words is ["quit"]) break;
    try
    {
        if (words.Length > 0 && !await Run(words)) Console.WriteLine(Usage);
    }
    catch (ApiException ex)
    {
        // Only ApiException is caught; it is printed and the loop goes on with the next line.
        Console.WriteLine($"error {ex.StatusCode}: {ex.ErrorCode} ({ex.Message})");
    }
}

async Task<bool> Run(string[] words)
{
    switch (words)
    {
        // The slice holds what follows the password, so three or four words fit; without a code
        // null is passed, and two or more extra words fall through to the usage.
        case ["login", var email, var password, .. var mfa] when mfa.Length <= 1:
            await client.LoginAsync(email, password, mfa.FirstOrDefault());
            Console.WriteLine($"signed in as {email}");
            break;
        case ["refresh"]:
            await client.RefreshAsync();
            Console.WriteLine("tokens refreshed");
            break;
        case ["register", var name, var platform]:
            var device = await client.RegisterDeviceAsync(name, platform);
            Console.WriteLine($"registered {device.Id} {device.Name} ({device.Platform})");
            break;
        case ["devices"]:
            var devices = await client.GetDevicesAsync();
            Console.WriteLine($"{AppResources.Settings_Devices}: {devices.Count}");
            foreach (var d in devices) Console.WriteLine($"  {d.Id} {d.Name} ({d.Platform}){(d.Revoked ? " revoked" : "")}");
            break;
        case ["servers"]:
            await servers.LoadCommand.ExecuteAsync(null);
            PrintServers();
            break;
        // A bare search sets an empty filter; the words after it are rejoined with single spaces.
        case ["search", .. var text]:
            servers.SearchText = string.Join(' ', text);
            PrintServers();
            break;
        // Only servers now visible are searched, so an id hidden by the current search, or any id
        // before servers has loaded, is reported missing.
        case ["favorite" or "select", var id]:
            var server = servers.VisibleServers.FirstOrDefault(s => s.Id == id);
            if (server is null) Console.WriteLine($"no server {id} in the list");
            else if (words[0] == "favorite") { servers.ToggleFavoriteCommand.Execute(server); PrintServers(); }
            else { servers.SelectedServer = server; Console.WriteLine($"{AppResources.Connect_SelectedServer}: {connect.SelectedServer?.Id}"); }
            break;
        case ["toggle"]:
            await connect.ToggleCommand.ExecuteAsync(null);
            Console.WriteLine($"{connect.StatusLabel} [{connect.ActionLabel}] {AppResources.Connect_Protocol}: {connect.ActiveProtocol}, " +
                              $"{AppResources.Connect_SelectedServer}: {connect.SelectedServer?.Id ?? AppResources.Connect_NoServer}");
            break;
        case ["stats"]:
            // Stats changes only when RefreshStats polls the service, which gives all zeros while
            // no tunnel is up.
            connect.RefreshStats();
            var stats = connect.Stats;
            Console.WriteLine($"{AppResources.Connect_Ping}: {stats.PingMs} ms, {AppResources.Connect_Download}: {stats.DownloadBytes} B, " +
                              $"{AppResources.Connect_Upload}: {stats.UploadBytes} B, {AppResources.Connect_Duration}: {stats.Duration:c}");
            break;
        // Set runs during matching: on success this label shares the settings body and prints the
        // result; on refusal no later case fits and default prints the usage.
        case ["set", var key, var value] when Set(key, value):
        case ["settings"]:
            PrintSettings();
            break;
        case ["account"]:
            await settings.LoadAccountAsync();
            Console.WriteLine($"{AppResources.Settings_Account}: {settings.PlanName}, {AppResources.Settings_Subscription}: {settings.SubscriptionStatus}, " +
                              $"device limit: {settings.DeviceLimit}");
            break;
        case ["signout"]:
            settings.SignOutCommand.Execute(null);
            Console.WriteLine($"{AppResources.Settings_SignOut}: done");
            break;
        default:
            return false;
    }
    return true;
}

// Answers whether key and value were understood; on false nothing is changed.
bool Set(string key, string value)
{
    // Only lowercase on and off count; anything else leaves on null and the five switch cases
    // refuse it.
    bool? on = value switch { "on" => true, "off" => false, _ => null };
    switch (key)
    {
        case "killswitch" when on is { } v: settings.KillSwitch = v; break;
        case "splittunnel" when on is { } v: settings.SplitTunnel = v; break;
        case "autoconnect" when on is { } v: settings.AutoConnect = v; break;
        case "alwayson" when on is { } v: settings.AlwaysOn = v; break;
        case "censorship" when on is { } v: settings.CensorshipResistant = v; break;
        case "protocol" when value is "auto" or "wireguard" or "openvpn": settings.PreferredProtocol = value; break;
        // The value is already a lowercase member name, and ignoreCase lets Enum.Parse map light
        // to AppTheme.Light.
        case "theme" when value is "system" or "light" or "dark": settings.Theme = Enum.Parse<AppTheme>(value, true); break;
        case "language": settings.Language = value; break;
        default: return false;
    }
    return true;
}

void PrintServers()
{
    Console.WriteLine($"{AppResources.Servers_Title}: {servers.VisibleServers.Count}");
    foreach (var s in servers.VisibleServers)
    {
        // Favourites get a star; ids are padded to ten columns.
        Console.WriteLine($"{(servers.IsFavorite(s) ? "*" : " ")} {s.Id,-10} {s.City}, {s.Country} ({s.Region}) {AppResources.Servers_Load} {s.LoadPct}%");
    }
}

void PrintSettings()
{
    string OnOff(bool v) => v ? "on" : "off";
    var theme = settings.Theme switch
    {
        AppTheme.Light => AppResources.Settings_Theme_Light,
        AppTheme.Dark => AppResources.Settings_Theme_Dark,
        _ => AppResources.Settings_Theme_System,
    };
    Console.WriteLine($"{AppResources.Settings_KillSwitch}: {OnOff(settings.KillSwitch)}, {AppResources.Settings_SplitTunnel}: {OnOff(settings.SplitTunnel)}, " +
                      $"{AppResources.Settings_AutoConnect}: {OnOff(settings.AutoConnect)}, {AppResources.Settings_AlwaysOn}: {OnOff(settings.AlwaysOn)}, " +
                      $"{AppResources.Settings_Censorship}: {OnOff(settings.CensorshipResistant)}");
    // An empty language shows as a dash.
    Console.WriteLine($"{AppResources.Settings_Protocol}: {settings.PreferredProtocol}, {AppResources.Settings_Theme}: {theme}, " +
                      $"{AppResources.Settings_Language}: {(settings.Language == "" ? "-" : settings.Language)}");
}
