/*
 * Mirrors the stored settings into bindable properties and writes each user change straight back
 * to the settings store. The constructor loads once and copies the values across with a guard flag
 * raised, so that copy does not trigger writes. After that, every property change reloads, mutates
 * and saves the stored settings. Account fields are filled separately by LoadAccountAsync, which
 * needs the control plane to accept the session.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorreVik.Services;

namespace TorreVik.ViewModels;

/// <summary>
/// Settings + account screen logic. Toggle changes persist through ISettingsStore and
/// flow into Tunnel options; account state comes from the control plane.
/// </summary>
public sealed partial class SettingsViewModel : ObservableObject
{
    private readonly ISettingsStore _store;
    private readonly IControlPlaneClient _control;
    private AppSettings _settings;
    /// <summary>
    /// True only while LoadFromSettings copies values in; Persist ignores changes made during that
    /// window.
    /// </summary>
    private bool _loading;

    public SettingsViewModel(ISettingsStore store, IControlPlaneClient control)
    {
        _store = store;
        _control = control;
        _settings = store.Load();
        LoadFromSettings();
    }

    private void LoadFromSettings()
    {
        _loading = true;
        KillSwitch = _settings.KillSwitch;
        SplitTunnel = _settings.SplitTunnel;
        AutoConnect = _settings.AutoConnect;
        AlwaysOn = _settings.AlwaysOn;
        CensorshipResistant = _settings.CensorshipResistant;
        Theme = _settings.Theme;
        Language = _settings.Language;
        PreferredProtocol = _settings.PreferredProtocol;
        _loading = false;
    }

    /// <summary>Pull plan + entitlements from the control plane (needs a valid session).</summary>
    public async Task LoadAccountAsync(CancellationToken ct = default)
    {
        try
        {
            // If the entitlements call throws, the subscription is never requested and the account
            // fields are cleared below.
            var ent = await _control.GetEntitlementsAsync(ct);
            PlanName = ent.PlanId;
            DeviceLimit = ent.DeviceLimit;
            var sub = await _control.GetSubscriptionAsync(ct);
            // An existing subscription's status wins. With no subscription, an active entitlement
            // supplies its own status, otherwise the text is "free"; for example, a null
            // subscription and an inactive entitlement show "free".
            SubscriptionStatus = sub?.Status ?? (ent.Active ? ent.Status : "free");
        }
        catch (ApiException)
        {
            // Any ApiException, including 401, clears the account display and reaches the caller.
            SubscriptionStatus = "";
            PlanName = "";
            DeviceLimit = 0;
            throw;
        }
    }

    [RelayCommand]
    private void SignOut() => _control.Logout();

    /// <summary>Re-persist a single boolean toggle.</summary>
    private void Persist(Action<AppSettings> mutate)
    {
        if (_loading) return;
        // Reloaded first, so changes that other screens saved to the same store are kept.
        _settings = _store.Load();
        // Only the one changed field is written into the freshly loaded object, so values this
        // screen never shows, such as exclusions and favorites, are saved back unchanged.
        mutate(_settings);
        _store.Save(_settings);
    }

    /// <summary>
    /// Each generated property calls its On...Changed hook only when the new value differs, and the
    /// hook saves that single field through Persist.
    /// </summary>
    [ObservableProperty] private bool _killSwitch;
    partial void OnKillSwitchChanged(bool value) => Persist(s => s.KillSwitch = value);

    [ObservableProperty] private bool _splitTunnel;
    partial void OnSplitTunnelChanged(bool value) => Persist(s => s.SplitTunnel = value);

    [ObservableProperty] private bool _autoConnect;
    partial void OnAutoConnectChanged(bool value) => Persist(s => s.AutoConnect = value);

    [ObservableProperty] private bool _alwaysOn;
    partial void OnAlwaysOnChanged(bool value) => Persist(s => s.AlwaysOn = value);

    [ObservableProperty] private bool _censorshipResistant;
    partial void OnCensorshipResistantChanged(bool value) => Persist(s => s.CensorshipResistant = value);

    [ObservableProperty] private AppTheme _theme;
    partial void OnThemeChanged(AppTheme value) => Persist(s => s.Theme = value);

    [ObservableProperty] private string _language = "";
    partial void OnLanguageChanged(string value) => Persist(s => s.Language = value);

    [ObservableProperty] private string _preferredProtocol = "auto";
    partial void OnPreferredProtocolChanged(string value) => Persist(s => s.PreferredProtocol = value);

    // Account-derived display state.
    [ObservableProperty] private string _subscriptionStatus = "";
    [ObservableProperty] private string _planName = "";
    [ObservableProperty] private int _deviceLimit;
}
