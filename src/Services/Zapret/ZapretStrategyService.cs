/*
 * Supplies the strategy list from the catalog file, rebuilding it only when the favorite id or the
 * file's last write time changes. In the built list the favorite is sorted first and labelled as
 * recommended. The rest follow by display name, ignoring case.
 */
using System.IO;
using Detour.Models.App;
using Detour.Models.Zapret;
using Detour.Services.App;

namespace Detour.Services.Zapret;

/// <summary>
/// Стратегии из ручного каталога с кэшем по времени изменения файла.
/// </summary>
public sealed class ZapretStrategyService : IZapretStrategyService
{
    private readonly StrategyCatalogService _catalogService;
    private readonly IAppSettingsService _appSettingsService;
    private readonly IZapretPaths _paths;

    private IReadOnlyList<BypassStrategy>? _cache;
    private string? _cachedFavoriteId;
    /// <summary>
    /// A missing file yields MinValue, so the list stays cached until the file appears.
    /// </summary>
    private DateTime _cachedCatalogWriteTimeUtc;

    public ZapretStrategyService(
        StrategyCatalogService catalogService,
        IAppSettingsService appSettingsService,
        IZapretPaths paths)
    {
        _catalogService = catalogService;
        _appSettingsService = appSettingsService;
        _paths = paths;
    }

    public IReadOnlyList<BypassStrategy> GetStrategies()
    {
        // A null favorite becomes an empty string before the cache comparison.
        var favoriteId = _appSettingsService.Get().FavoriteStrategyId ?? string.Empty;
        var catalogWriteTime = GetCatalogWriteTimeUtc();

        // Example: setting a new favorite, or editing the catalog file, rebuilds the list on the
        // next call.
        if (_cache is not null
            && _cachedFavoriteId == favoriteId
            && _cachedCatalogWriteTimeUtc == catalogWriteTime)
        {
            return _cache;
        }

        _cachedFavoriteId = favoriteId;
        _cachedCatalogWriteTimeUtc = catalogWriteTime;
        _cache = BuildStrategies(favoriteId);
        return _cache;
    }

    public void InvalidateCache()
    {
        // Clearing the list alone forces a rebuild on the next call, whatever the stored keys
        // hold.
        _cache = null;
        _cachedFavoriteId = null;
        _cachedCatalogWriteTimeUtc = default;
    }

    private IReadOnlyList<BypassStrategy> BuildStrategies(string favoriteId)
    {
        var catalog = _catalogService.LoadCatalog();

        // Under OrderByDescending, true sorts before false, which puts the favorite first. Ties
        // then sort by the display name, which may carry the suffix.
        return catalog.Strategies
            .Select(entry =>
            {
                // The match ignores case, so an id differing from the favorite only in case is
                // labelled.
                var displayName = entry.Id.Equals(favoriteId, StringComparison.OrdinalIgnoreCase)
                    ? $"{entry.DisplayName} (рекомендуется)"
                    : entry.DisplayName;

                return new BypassStrategy(entry.Id, displayName, entry.Arguments);
            })
            .OrderByDescending(s => s.Id.Equals(favoriteId, StringComparison.OrdinalIgnoreCase))
            .ThenBy(s => s.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private DateTime GetCatalogWriteTimeUtc()
    {
        var path = _paths.StrategiesCatalogFile;
        if (!File.Exists(path))
            return DateTime.MinValue;

        return File.GetLastWriteTimeUtc(path);
    }
}
