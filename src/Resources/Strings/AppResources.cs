/*
 * Exposes each UI string as a static property whose getter passes its own name, via nameof, to one
 * shared lookup, so the property name and the resource key are always the same text. Nothing is
 * cached in this class: every read goes through the single ResourceManager, so renaming a property
 * also renames the key it asks for, and the resource files then need a matching entry.
 */
using System.Globalization;
using System.Resources;

namespace TorreVik.Resources.Strings;

/// <summary>
/// Localized UI strings backed by the embedded <c>AppResources</c> resources.
/// Resolution uses <see cref="Culture"/> when set, otherwise
/// <see cref="CultureInfo.CurrentUICulture"/>, at access time, so switching the
/// UI culture at runtime takes effect on the next property read. A missing key
/// resolves to the key name itself.
///
/// Strings live here as properties rather than as raw key lookups — keeping the
/// call sites refactor-safe and giving Intellisense the surface for every key.
/// </summary>
public static class AppResources
{
    /// <summary>
    /// Null by default; setting it pins every lookup to one culture regardless of the current UI
    /// culture, and setting it back to null restores the per-read use of CurrentUICulture.
    /// </summary>
    public static CultureInfo? Culture { get; set; }

    /// <summary>
    /// The base name must match the manifest name of the embedded resources in this assembly;
    /// ResourceManager loads each culture's resource set on first request and reuses it afterwards.
    /// </summary>
    private static readonly ResourceManager ResourceManager =
        new("TorreVik.Resources.Strings.AppResources", typeof(AppResources).Assembly);

    /// <summary>
    /// Example: with Culture null and a UI culture of fr-CA, a lookup tries fr-CA, then fr, then
    /// the neutral resources; only when all three lack the name does GetString return null and the
    /// key name is returned instead.
    /// </summary>
    private static string Get(string name) =>
        ResourceManager.GetString(name, Culture ?? CultureInfo.CurrentUICulture) ?? name;

    /// <summary>
    /// Each property returns a fresh lookup on every read, so callers that store the result keep
    /// the old culture's text after a switch until they read the property again.
    /// </summary>
    public static string App_Name => Get(nameof(App_Name));

    public static string Nav_Connect => Get(nameof(Nav_Connect));
    public static string Nav_Servers => Get(nameof(Nav_Servers));
    public static string Nav_Settings => Get(nameof(Nav_Settings));

    public static string Status_Connected => Get(nameof(Status_Connected));
    public static string Status_Connecting => Get(nameof(Status_Connecting));
    public static string Status_Disconnected => Get(nameof(Status_Disconnected));
    public static string Status_Reconnecting => Get(nameof(Status_Reconnecting));
    public static string Status_Disconnecting => Get(nameof(Status_Disconnecting));
    public static string Status_Error => Get(nameof(Status_Error));

    public static string Action_Connect => Get(nameof(Action_Connect));
    public static string Action_Disconnect => Get(nameof(Action_Disconnect));

    public static string Connect_Ping => Get(nameof(Connect_Ping));
    public static string Connect_Download => Get(nameof(Connect_Download));
    public static string Connect_Upload => Get(nameof(Connect_Upload));
    public static string Connect_Duration => Get(nameof(Connect_Duration));
    public static string Connect_Protocol => Get(nameof(Connect_Protocol));
    public static string Connect_SelectedServer => Get(nameof(Connect_SelectedServer));
    public static string Connect_NoServer => Get(nameof(Connect_NoServer));

    public static string Servers_Title => Get(nameof(Servers_Title));
    public static string Servers_Search => Get(nameof(Servers_Search));
    public static string Servers_Favorites => Get(nameof(Servers_Favorites));
    public static string Servers_All => Get(nameof(Servers_All));
    public static string Servers_Load => Get(nameof(Servers_Load));
    public static string Servers_Ping => Get(nameof(Servers_Ping));
    public static string Servers_Fastest => Get(nameof(Servers_Fastest));

    public static string Settings_Title => Get(nameof(Settings_Title));
    public static string Settings_KillSwitch => Get(nameof(Settings_KillSwitch));
    public static string Settings_SplitTunnel => Get(nameof(Settings_SplitTunnel));
    public static string Settings_AutoConnect => Get(nameof(Settings_AutoConnect));
    public static string Settings_AlwaysOn => Get(nameof(Settings_AlwaysOn));
    public static string Settings_Censorship => Get(nameof(Settings_Censorship));
    public static string Settings_Protocol => Get(nameof(Settings_Protocol));
    public static string Settings_Language => Get(nameof(Settings_Language));
    public static string Settings_Theme => Get(nameof(Settings_Theme));
    public static string Settings_Theme_Light => Get(nameof(Settings_Theme_Light));
    public static string Settings_Theme_Dark => Get(nameof(Settings_Theme_Dark));
    public static string Settings_Theme_System => Get(nameof(Settings_Theme_System));
    public static string Settings_Account => Get(nameof(Settings_Account));
    public static string Settings_Subscription => Get(nameof(Settings_Subscription));
    public static string Settings_Devices => Get(nameof(Settings_Devices));
    public static string Settings_SignOut => Get(nameof(Settings_SignOut));
}
