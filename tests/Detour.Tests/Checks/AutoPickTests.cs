using Detour.Models.Zapret;

namespace Detour.Tests.Checks;

public sealed class AutoPickTests
{
    [Fact]
    public async Task NoWorkingStrategyStopsWinwsAndRestoresTheSnapshot()
    {
        using var rig = new ChecksRig();
        rig.Bypass.InstallWinwsStandIn();
        var strategies = rig.Bypass.Strategies.GetStrategies();
        var last = strategies[^1];
        rig.Bypass.Settings.Update(s => s.LastStrategyId = last.Id);
        var reports = new List<AutoPickProgress>();

        var result = await rig.Picker.PickBestStrategyAsync(AutoPickOptions.Default, new SyncProgress<AutoPickProgress>(reports.Add));

        // Every strategy was tried, the last used first; none got winws running here (the start
        // checks refuse on Linux), so none could be scored.
        Assert.Null(result.Strategy);
        Assert.Equal(strategies.Count, result.Results.Count);
        Assert.Equal(last, result.Results[0].Strategy);
        Assert.All(result.Results, r => Assert.False(r.WinwsStarted));
        Assert.Equal("Рабочая стратегия не найдена.", result.AttemptLog[^1]);
        Assert.Equal("Рабочая стратегия не найдена.", reports[^1].Message);
        Assert.False(rig.Bypass.Process.IsManagedProcessRunning);
        Assert.Equal(last.Id, rig.Bypass.Settings.Get().LastStrategyId);
        Assert.Empty(rig.History.GetRecent());
    }
}
