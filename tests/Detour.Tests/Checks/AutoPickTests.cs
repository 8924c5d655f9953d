using Detour.Core.Localization;
using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.Services.Zapret;

namespace Detour.Tests.Checks;

/// <summary>
/// Auto-pick behind the licence gate, on the one-day trial of a fresh data folder.
/// </summary>
public sealed class AutoPickTests
{
    /// <summary>
    /// Activation must succeed on the fresh data folder; TrialUsageService then counts runs against
    /// that trial licence.
    /// </summary>
    private static TrialUsageService StartTrial(out LicenseService license)
    {
        var remote = new RemoteLicenseService();
        license = new LicenseService(new LicenseRevocationService(), remote, new LicenseSyncService(remote));
        Assert.True(license.TryActivateTrialIfEligible());
        return new TrialUsageService(license);
    }

    [Fact]
    public async Task NoWorkingStrategyStopsWinwsAndRestoresTheSnapshot()
    {
        using var rig = new ChecksRig();
        var bypass = rig.Bypass;
        var trial = StartTrial(out var license);
        var preflight = new ZapretPreflightService(bypass.Paths, bypass.Bootstrap, bypass.Status, rig.Curl, license, new LegacyBypassCleanupService());
        var runner = new ZapretRunnerService(preflight, trial, bypass.Arguments, bypass.Process, bypass.Settings, bypass.Paths);
        var picker = new ZapretStrategyPickerService(
            bypass.Strategies, runner, rig.Connectivity, bypass.Process, bypass.Status, bypass.Settings, rig.Curl, rig.History);
        bypass.InstallWinwsStandIn();
        var strategies = bypass.Strategies.GetStrategies();
        var last = strategies[^1];
        // Marking the last strategy as last used puts it first in the try order, as the first
        // result asserts below.
        bypass.Settings.Update(s => s.LastStrategyId = last.Id);
        var reports = new List<AutoPickProgress>();

        // SyncProgress records reports on this thread in order, so the final report can be
        // compared below.
        var result = await picker.PickBestStrategyAsync(AutoPickOptions.Default, new SyncProgress<AutoPickProgress>(reports.Add));

        // Every strategy was tried, the last used first; none got winws running here (the start
        // checks refuse on Linux), so none could be scored.
        Assert.Null(result.Strategy);
        Assert.Equal(strategies.Count, result.Results.Count);
        Assert.Equal(last, result.Results[0].Strategy);
        Assert.All(result.Results, r => Assert.False(r.WinwsStarted));
        Assert.Equal("Рабочая стратегия не найдена.", result.AttemptLog[^1]);
        // The final progress message matches the final attempt-log line.
        Assert.Equal("Рабочая стратегия не найдена.", reports[^1].Message);
        Assert.False(bypass.Process.IsManagedProcessRunning);
        // LastStrategyId is unchanged and no history was written, since no strategy scored.
        Assert.Equal(last.Id, bypass.Settings.Get().LastStrategyId);
        Assert.Empty(rig.History.GetRecent());
    }

    [Fact]
    public void TheTrialsFourthAutoPickIsRefused()
    {
        using var rig = new ChecksRig();
        var trial = StartTrial(out _);

        // Three runs are allowed; the fourth gets the limit message formatted with 3.
        for (var run = 1; run <= 3; run++)
            Assert.True(trial.TryBeginAutoPick(out _));

        Assert.False(trial.TryBeginAutoPick(out var message));
        Assert.Equal(string.Format(FeatureCopy.Trial.AutoPickLimit, 3), message);
    }
}
