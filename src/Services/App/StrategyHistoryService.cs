/*
 * Keeps a short list of strategies that recently worked, newest first, inside the app settings,
 * and uses it to choose a fallback strategy. RecordSuccess writes the list through the settings
 * service's Update callback, while GetRecent and GetNextAlternate only read it. GetNextAlternate
 * relies on GetRecent for its ordering, so both see the same capped view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Detour.Models.App;
using Detour.Models.Zapret;
namespace Detour.Services.App;

public sealed class StrategyHistoryService : IStrategyHistoryService
{
    /// <summary>
    /// Caps both the stored history and what GetRecent returns.
    /// </summary>
    private const int MaxEntries = 5;

    private readonly IAppSettingsService _settingsService;

    public StrategyHistoryService(IAppSettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public IReadOnlyList<StrategyHistoryEntry> GetRecent()
    {
        // Sorts by timestamp instead of trusting the stored order, so a hand-edited or reordered
        // settings file still yields newest first.
        return _settingsService.Get().StrategyHistory
            .OrderByDescending(e => e.RecordedAtUtc)
            .Take(MaxEntries)
            .ToList();
    }

    public void RecordSuccess(string strategyId, string displayName)
    {
        if (string.IsNullOrWhiteSpace(strategyId))
        {
            return;
        }

        var existing = _settingsService.Get().StrategyHistory;
        // Skips the write when this id is already at the front, compared case-insensitively, so
        // repeated successes do not rewrite settings; that entry's timestamp is left unchanged.
        if (existing is { Count: > 0 } && existing[0].StrategyId.Equals(strategyId, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        _settingsService.Update(settings =>
        {
            settings.StrategyHistory ??= [];
            // Removes any older entry for the same id before re-inserting it at the front, so each
            // id appears at most once.
            settings.StrategyHistory.RemoveAll(e =>
                e.StrategyId.Equals(strategyId, StringComparison.OrdinalIgnoreCase));
            settings.StrategyHistory.Insert(0, new StrategyHistoryEntry
            {
                StrategyId = strategyId,
                DisplayName = displayName,
                RecordedAtUtc = DateTime.UtcNow,
            });
            // Example: five stored entries plus a new id gives six, and Take(5) drops the last
            // (oldest) one; re-recording an existing id stays at five because of the removal
            // above.
            if (settings.StrategyHistory.Count > MaxEntries)
            {
                settings.StrategyHistory = settings.StrategyHistory.Take(MaxEntries).ToList();
            }
        });
    }

    /// <summary>
    /// Fallback order is: recent history entries that are not the current id and still exist in
    /// strategies, then the favorite if set, different and present, then the first strategy with a
    /// different id; returns null when strategies holds nothing else.
    /// </summary>
    public BypassStrategy? GetNextAlternate(string currentStrategyId, IReadOnlyList<BypassStrategy> strategies)
    {
        foreach (var entry in GetRecent())
        {
            if (entry.StrategyId.Equals(currentStrategyId, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var strategy = strategies.FirstOrDefault(s =>
                s.Id.Equals(entry.StrategyId, StringComparison.OrdinalIgnoreCase));
            if (strategy is not null)
            {
                return strategy;
            }
        }

        var settings = _settingsService.Get();
        if (!string.IsNullOrWhiteSpace(settings.FavoriteStrategyId) &&
            !settings.FavoriteStrategyId.Equals(currentStrategyId, StringComparison.OrdinalIgnoreCase))
        {
            var favorite = strategies.FirstOrDefault(s =>
                s.Id.Equals(settings.FavoriteStrategyId, StringComparison.OrdinalIgnoreCase));
            if (favorite is not null)
            {
                return favorite;
            }
        }

        return strategies.FirstOrDefault(s =>
            !s.Id.Equals(currentStrategyId, StringComparison.OrdinalIgnoreCase));
    }
}
