/*
 * Holds the full catalogue from the control plane in a private list and rebuilds the bound Servers
 * collection from it whenever the catalogue loads, the search text changes or a favourite is
 * toggled. Filtering matches the trimmed query case-insensitively against city, country, region or
 * id. Ordering puts favourites first, then lower load. Favourites are read from the settings store
 * on each call, so a toggle loads, flips membership and saves before re-filtering.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TorreVik.Models;
using TorreVik.Services;

namespace TorreVik.ViewModels;

/// <summary>
/// Server catalogue with search and favourites. Favourites are persisted in settings so
/// they survive restarts; the catalogue itself is fetched from the control plane.
/// </summary>
public sealed partial class ServersViewModel : ObservableObject
{
    private readonly IControlPlaneClient _control;
    private readonly ISettingsStore _settings;
    private readonly List<VpnServer> _all = new();

    [ObservableProperty] private string _searchText = "";
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private VpnServer? _selectedServer;

    public ObservableCollection<VpnServer> Servers { get; } = new();

    public ServersViewModel(IControlPlaneClient control, ISettingsStore settings)
    {
        _control = control;
        _settings = settings;
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            var servers = await _control.GetServersAsync();
            // Cleared before adding so a reload replaces the catalogue rather than appending to
            // it. If the fetch throws, the old list and Servers stay as they were, and IsLoading
            // is still reset.
            _all.Clear();
            _all.AddRange(servers);
            ApplyFilter();
        }
        finally
        {
            IsLoading = false;
        }
    }

    public bool IsFavorite(VpnServer server) => _settings.Load().Favorites.Contains(server.Id);

    [RelayCommand]
    private void ToggleFavorite(VpnServer? server)
    {
        if (server is null) return;
        var s = _settings.Load();
        // Remove returns false when the id is absent, so one call both unfavourites and
        // favourites.
        if (!s.Favorites.Remove(server.Id)) s.Favorites.Add(server.Id);
        _settings.Save(s);
        ApplyFilter();
    }

    partial void OnSearchTextChanged(string value) => ApplyFilter();

    private void ApplyFilter()
    {
        // A hash set keeps each favourite lookup during sorting cheap.
        var favorites = _settings.Load().Favorites.ToHashSet();
        var query = SearchText.Trim();

        IEnumerable<VpnServer> filtered = _all;
        if (query.Length > 0)
        {
            filtered = filtered.Where(s =>
                s.City.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                s.Country.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                s.Region.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                s.Id.Contains(query, StringComparison.OrdinalIgnoreCase));
        }

        var ordered = filtered
            .OrderByDescending(s => favorites.Contains(s.Id))
            .ThenBy(s => s.LoadPct)
            .ToList();

        // Refilled in place because Servers is getter-only and bindings hold this same instance.
        Servers.Clear();
        foreach (var s in ordered) Servers.Add(s);
    }

    /// <summary>Exposes the filtered list as a read-only view.</summary>
    public IReadOnlyList<VpnServer> VisibleServers => Servers;
}
