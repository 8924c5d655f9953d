/*
 * Writes three stability samples, two from yesterday and one from today, to stability.json in a
 * fresh data folder, and checks how the detail page groups them by local day.
 */
using System.Text.Json;
using Detour.Models.App;
using Detour.Services.App;
using Detour.Tests.TestSupport;
using Detour.ViewModels.Home;

namespace Detour.Tests.Checks;

public sealed class StabilityPageTests
{
    [Fact]
    public void TheStabilityPageGroupsSamplesByDay()
    {
        using var data = new TestDataFolder();
        var yesterday = DateTime.Today.AddDays(-1);
        // Times are given in local time and stored as UTC, so grouping by local day puts each
        // sample back on its own day.
        StabilitySample Sample(DateTime local, int score, int? ping) =>
            new() { TimestampUtc = local.ToUniversalTime(), Score = score, DiscordLatencyMs = ping };
        File.WriteAllText(Path.Combine(data.Root, "stability.json"), JsonSerializer.Serialize(new[]
        {
            Sample(yesterday.AddHours(10), 100, 100),
            Sample(yesterday.AddHours(12), 55, null),
            Sample(DateTime.Today.AddHours(1), 100, 300),
        }));
        using var history = new StabilityHistoryService();
        // Back is not pressed here, so the page needs no navigation.
        var page = new StabilityDetailViewModel(history, null!, new LocalizationService(new AppSettingsService()));

        page.OnViewLoaded();

        // The chart runs oldest day first, the log newest first; each day keeps its own checks.
        Assert.Equal([2, 1], page.ChartDayGroups.Select(g => g.Samples.Count));
        // Yesterday holds two samples and today one: oldest first gives 2 then 1 for the chart,
        // and newest first gives 1 then 2 for the log.
        Assert.Equal([1, 2], page.HistoryDayGroups.Select(g => g.Samples.Count));
        // Yesterday comes first in the chart and second in the log.
        Assert.Equal(page.ChartDayGroups[0].DayLabel, page.HistoryDayGroups[1].DayLabel);
        Assert.Equal(110 * (1 - 50 / 1950.0), page.ChartDayGroups[0].Samples[0].ChartBarHeight, 3);
        // The total counts all three samples across both days.
        Assert.Equal("3", page.TotalChecksText);
        Assert.True(page.HasSamples);
    }
}
