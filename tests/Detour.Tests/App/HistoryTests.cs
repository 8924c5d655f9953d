/*
 * Tests the in-memory event log, the stability samples and their scores, the recent-strategy list
 * with its alternate pick, and the per-strategy benchmark comparison. Tests that keep state on
 * disk run inside a TestDataFolder, and reloading is checked by building a new service over the
 * same folder.
 */
using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.Tests.TestSupport;

namespace Detour.Tests.App;

public sealed class HistoryTests
{
    [Fact]
    public void EventHistoryIsNewestFirstAndBounded()
    {
        var history = new EventHistoryService();
        var changed = 0;
        history.Changed += (_, _) => changed++;

        for (var i = 0; i < 250; i++)
        {
            history.Add("Bypass", $"event {i}");
        }

        // Asking for 300 still yields 200: of 250 adds only the newest 200 are kept, so events 0
        // to 49 are gone and the list runs from event 249 down to event 50, while Changed fired
        // once per add.
        var recent = history.GetRecent(300);
        Assert.Equal(250, changed);
        Assert.Equal(200, recent.Count);
        Assert.Equal("event 249", recent[0].Message);
        Assert.Equal("event 50", recent[^1].Message);
    }

    [Fact]
    public void StabilityRecordScoresSamplesAndKeepsThemAcrossRestarts()
    {
        using var data = new TestDataFolder();
        using (var history = new StabilityHistoryService())
        {
            history.Record(discordOk: true, youtubeOk: true, bypassActive: true, discordLatencyMs: 120);
            // The YouTube latency given with a failed YouTube check comes back null after the
            // reload.
            history.Record(discordOk: true, youtubeOk: false, bypassActive: true, youtubeLatencyMs: 90_000);
            history.Record(discordOk: false, youtubeOk: false, bypassActive: true);
            history.Record(discordOk: true, youtubeOk: true, bypassActive: false);
        }

        using var reloaded = new StabilityHistoryService();
        var samples = reloaded.GetSamples();
        // Expected scores: both checks ok gives 100, only Discord ok 55, neither 15, and an
        // inactive bypass 0 even with both ok. GetRecentSamples(2) returns the last two in
        // recorded order.
        Assert.Equal([100, 55, 15, 0], samples.Select(s => s.Score));
        Assert.Equal(120, samples[0].DiscordLatencyMs);
        Assert.Null(samples[1].YouTubeLatencyMs);
        Assert.Equal([15, 0], reloaded.GetRecentSamples(2).Select(s => s.Score));
    }

    [Fact]
    public void StrategyHistoryKeepsFiveDistinctAndPicksAnAlternate()
    {
        using var data = new TestDataFolder();
        var settings = new AppSettingsService();
        var history = new StrategyHistoryService(settings);
        // Seven successes, a to f and then B; the short sleeps separate the records in time.
        foreach (var id in new[] { "a", "b", "c", "d", "e", "f", "B" })
        {
            history.RecordSuccess(id, id.ToUpperInvariant());
            Thread.Sleep(2);
        }

        // B replaces the earlier b regardless of case and moves to the front, and only five
        // distinct ids remain, so a, the oldest, is dropped.
        Assert.Equal(["B", "f", "e", "d", "c"], history.GetRecent().Select(e => e.StrategyId));

        var strategies = new[] { Strategy("b"), Strategy("x"), Strategy("c") };
        // With B, f, e, d, c in the history, the alternate to b among b, x and c is expected to be
        // c.
        Assert.Equal("c", history.GetNextAlternate("b", strategies)!.Id);
        settings.Update(s => s.StrategyHistory.Clear());
        // With the history emptied the favourite c is picked for b, and from c itself the expected
        // pick is b.
        settings.Update(s => s.FavoriteStrategyId = "c");
        Assert.Equal("c", history.GetNextAlternate("b", strategies)!.Id);
        Assert.Equal("b", history.GetNextAlternate("c", strategies)!.Id);
    }

    [Fact]
    public void ComparisonKeepsOneEntryPerStrategyNewestFirst()
    {
        using var data = new TestDataFolder();
        // Older settings may hold no list at all.
        File.WriteAllText(Path.Combine(data.Root, "settings.json"), """{"SettingsVersion":4,"StrategyComparisons":null}""");
        var comparison = new StrategyComparisonService(new AppSettingsService());

        Assert.Empty(comparison.GetEntries());
        comparison.Record(Benchmark("general", ok: 2));
        Thread.Sleep(2);
        comparison.Record(Benchmark("alt", ok: 1));
        Thread.Sleep(2);
        // GENERAL replaces the general entry regardless of case, taking score 5 and moving ahead
        // of alt.
        comparison.Record(Benchmark("GENERAL", ok: 5));

        var entries = comparison.GetEntries();
        Assert.Equal(["GENERAL", "alt"], entries.Select(e => e.StrategyId));
        Assert.Equal(5, entries[0].TotalScore);

        comparison.Clear();
        Assert.Empty(comparison.GetEntries());
    }

    private static BypassStrategy Strategy(string id) => new(id, id, "--wf-tcp=443");

    /// <summary>
    /// The ok count is the first connectivity value, and the test expects TotalScore to equal it.
    /// </summary>
    private static StrategyBenchmarkResult Benchmark(string id, int ok) =>
        new(Strategy(id), new ScoredConnectivityResult(ok, 1, 0, 1, 0, []), WinwsStarted: true);
}
