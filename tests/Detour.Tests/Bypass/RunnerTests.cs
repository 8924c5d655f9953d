/*
 * Tests the runner's preflight refusal when the bundle has no winws, auto-start handling, and two
 * health-monitor passes: stopping a trial bypass at the daily limit and a failed adaptive restart.
 * The monitor's private RunCheckAsync is invoked through reflection so one pass runs on demand,
 * and InterfaceStub supplies the dependencies the tests do not exercise.
 */
using System.Reflection;
using Detour.Core.Localization;
using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.Services.Zapret;
using Detour.Tests.TestSupport;

namespace Detour.Tests.Bypass;

public sealed class RunnerTests
{
    [Fact]
    public async Task StartAndServiceInstallAreRefusedWhenTheBundleHasNoWinws()
    {
        using var rig = new BypassRig();
        var general = rig.Strategies.GetStrategies().Single(s => s.Id == "general");

        // Preflight throws with a single blocking issue whose title the test checks.
        var error = await Assert.ThrowsAsync<PreflightException>(() => rig.Runner.StartBypassAsync(general));

        var issue = Assert.Single(error.Issues);
        Assert.True(issue.IsBlocking);
        Assert.Equal("Компоненты", issue.Title);
        // The refusal comes after bootstrap has written the catalog, yet no process runs and no
        // last strategy is saved.
        Assert.True(File.Exists(rig.Paths.StrategiesCatalogFile));
        Assert.False(rig.Process.IsManagedProcessRunning);
        Assert.Null(rig.Settings.Get().LastStrategyId);

        // The background service passes the same gate before sc.exe is reached.
        await Assert.ThrowsAsync<PreflightException>(() => rig.Runner.InstallServiceAsync(general));
    }

    [Fact]
    public async Task AutoStartDoesNothingWhileOffAndKeepsAFailedStartFromEscaping()
    {
        using var rig = new BypassRig();
        var events = new EventHistoryService();
        var autoStart = new BypassAutoStartService(
            rig.Settings, rig.Status, rig.Strategies, new ProviderProfileService(), rig.Runner,
            new StrategyHistoryService(rig.Settings), events);

        // With auto-start off the call logs no event and does not even lay out the bundle.
        await autoStart.TryAutoStartAsync();
        Assert.Empty(events.GetRecent(10));
        Assert.False(Directory.Exists(rig.Paths.BinDirectory));

        rig.Settings.Update(s =>
        {
            s.AutoStartBypassOnLaunch = true;
            s.SelectedProviderId = "mgts";
        });
        // With auto-start on and the mgts provider the runner is reached, and its preflight
        // exception is caught rather than thrown here.
        await autoStart.TryAutoStartAsync();

        // The runner was reached: its preflight laid out the bundle, then refused the start.
        Assert.True(Directory.Exists(rig.Paths.BinDirectory));
        var entry = Assert.Single(events.GetRecent(10));
        var refusal = await Assert.ThrowsAsync<PreflightException>(
            () => rig.Runner.StartBypassAsync(rig.Strategies.GetStrategies()[0]));
        // The single event message equals what a direct start throws, and no strategy success is
        // recorded.
        Assert.Equal(refusal.Message, entry.Message);
        Assert.Empty(rig.Settings.Get().StrategyHistory);
    }

    [Fact]
    public async Task MonitorPassStopsATrialBypassAtTheDailyLimitWithMonitoringOff()
    {
        using var rig = new BypassRig();
        var remote = new RemoteLicenseService();
        var license = new LicenseService(new LicenseRevocationService(), remote, new LicenseSyncService(remote));
        // A trial is activated so that TrialUsageService has quota to use up, while the
        // EnableHealthMonitor setting stays off.
        Assert.True(license.TryActivateTrialIfEligible());
        using var monitor = new BypassHealthMonitorService(
            rig.Settings, rig.Status, rig.Process, InterfaceStub.Create<IZapretConnectivityService>(), rig.Runner,
            rig.Strategies, InterfaceStub.Create<ISmartNotificationService>(), InterfaceStub.Create<IStabilityHistoryService>(),
            InterfaceStub.Create<IStrategyHistoryService>(), new EventHistoryService(), new TrialUsageService(license));
        var runCheck = typeof(BypassHealthMonitorService).GetMethod("RunCheckAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;
        Assert.False(rig.Settings.Get().EnableHealthMonitor);
        rig.Bootstrap.EnsureInitialized();
        // InstallWinwsStandIn puts a runnable winws in place, so the managed process starts and
        // the wait returns true.
        rig.InstallWinwsStandIn();
        rig.Process.Start(rig.Arguments.Build(rig.Strategies.GetStrategies()[0]));
        Assert.True(await rig.Process.WaitForProcessAsync(TimeSpan.FromSeconds(10), CancellationToken.None));

        // With quota left a pass changes nothing; once the day is used up the same pass stops winws.
        // A monitor stopped while that pass runs schedules no further pass.
        await (Task)runCheck.Invoke(monitor, null)!;
        Assert.True(rig.Process.IsManagedProcessRunning);
        // 7200 seconds of use is expected to exhaust the day's trial allowance, so the next pass
        // must stop winws.
        license.AddTrialBypassSeconds(7200);
        monitor.Start();
        var pass = (Task)runCheck.Invoke(monitor, null)!;
        // Start runs the monitor before the pass, and Stop is called while that pass is still in
        // flight.
        monitor.Stop();
        await pass;

        Assert.False(rig.Process.IsManagedProcessRunning);
        // _timer is read through reflection; null means the stopped monitor scheduled no further
        // pass.
        Assert.Null(typeof(BypassHealthMonitorService).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(monitor));
    }

    [Fact]
    public async Task MonitorRestartThatFailsIsToldAndKeepsTheStrategyThatRan()
    {
        using var rig = new BypassRig();
        var events = new EventHistoryService();
        var remote = new RemoteLicenseService();
        var license = new LicenseService(new LicenseRevocationService(), remote, new LicenseSyncService(remote));
        // The connectivity check returns an empty result, so nothing reports as reachable.
        using var monitor = new BypassHealthMonitorService(
            rig.Settings, rig.Status, rig.Process,
            InterfaceStub.Create<IZapretConnectivityService>(_ => Task.FromResult(new QuickConnectivityResult([]))), rig.Runner,
            rig.Strategies, InterfaceStub.Create<ISmartNotificationService>(), InterfaceStub.Create<IStabilityHistoryService>(),
            new StrategyHistoryService(rig.Settings), events, new TrialUsageService(license));
        var strategies = rig.Strategies.GetStrategies();
        // Health monitoring and adaptive strategy are on, with the running strategy saved as last
        // and a different one as favourite.
        rig.Settings.Update(s =>
        {
            s.EnableHealthMonitor = true;
            s.EnableAdaptiveStrategy = true;
            s.LastStrategyId = strategies[0].Id;
            s.FavoriteStrategyId = strategies[1].Id;
        });
        rig.Bootstrap.EnsureInitialized();
        rig.InstallWinwsStandIn();
        rig.Process.Start(rig.Arguments.Build(strategies[0]));
        Assert.True(await rig.Process.WaitForProcessAsync(TimeSpan.FromSeconds(10), CancellationToken.None));

        // Nothing answered, so the pass switches to the favourite: winws stops, and the start checks
        // refuse the new one here.
        await (Task)typeof(BypassHealthMonitorService).GetMethod("RunCheckAsync", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(monitor, null)!;

        Assert.False(rig.Process.IsManagedProcessRunning);
        // The logged message starts with AutoRestartFailed formatted with an empty argument, and
        // the last strategy stays the one that ran, since the switch to the favourite was refused.
        Assert.StartsWith(string.Format(AppCopy.Bypass.AutoRestartFailed, string.Empty), Assert.Single(events.GetRecent(10)).Message);
        Assert.Equal(strategies[0].Id, rig.Settings.Get().LastStrategyId);
    }
}
