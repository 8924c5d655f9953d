/*
 * Keeps a per-strategy list of the latest benchmark scores inside the app settings, reading and
 * writing only through IAppSettingsService. Record replaces any earlier entry with the same
 * strategy id, compared case-insensitively, and puts the new entry first. The list is capped at 30
 * entries on both write and read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Detour.Models.App;
using Detour.Models.Zapret;

namespace Detour.Services.App;

public sealed class StrategyComparisonService : IStrategyComparisonService
{
    private const int MaxEntries = 30;
    private readonly IAppSettingsService _settingsService;

    public StrategyComparisonService(IAppSettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// Returns the newest entries first by TestedAtUtc, at most MaxEntries of them; none when
    /// older settings lack the list.
    /// </summary>
    public IReadOnlyList<StrategyComparisonEntry> GetEntries()
    {
        return (_settingsService.Get().StrategyComparisons ?? [])
            .OrderByDescending(e => e.TestedAtUtc)
            .Take(MaxEntries)
            .ToList();
    }

    public void Record(StrategyBenchmarkResult result)
    {
        var entry = new StrategyComparisonEntry
        {
            StrategyId = result.Strategy.Id,
            DisplayName = result.Strategy.DisplayName,
            HttpOkCount = result.Score.HttpOkCount,
            HttpErrorCount = result.Score.HttpErrorCount,
            PingOkCount = result.Score.PingOkCount,
            TotalScore = result.Score.TotalScore,
            WinwsStarted = result.WinwsStarted,
            TestedAtUtc = DateTime.UtcNow,
        };

        _settingsService.Update(settings =>
        {
            settings.StrategyComparisons ??= [];
            // Removing before inserting keeps one entry per strategy, so a re-tested strategy
            // moves to the front rather than appearing twice.
            settings.StrategyComparisons.RemoveAll(e =>
                e.StrategyId.Equals(entry.StrategyId, StringComparison.OrdinalIgnoreCase));

            settings.StrategyComparisons.Insert(0, entry);
            if (settings.StrategyComparisons.Count > MaxEntries)
            {
                // Inserting at index 0 keeps the list newest-first, so Take drops the oldest
                // entries.
                settings.StrategyComparisons = settings.StrategyComparisons.Take(MaxEntries).ToList();
            }
        });
    }

    public void Clear()
    {
        // Assigns an empty list rather than null, so GetEntries and Record both start from an
        // empty list afterwards.
        _settingsService.Update(settings => settings.StrategyComparisons = []);
    }
}
