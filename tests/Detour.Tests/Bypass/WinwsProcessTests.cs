using System.Collections.Concurrent;
using Detour.Core.Localization;
using Detour.Models.Zapret;
using Detour.Services.Zapret;
using Detour.Tests.TestSupport;

namespace Detour.Tests.Bypass;

public sealed class WinwsProcessTests
{
    /// <summary>
    /// Single throws unless exactly one strategy has the id "general", so a missing or duplicated
    /// entry fails the test here.
    /// </summary>
    private static BypassStrategy General(BypassRig rig) => rig.Strategies.GetStrategies().Single(s => s.Id == "general");

    [Fact]
    public async Task StandInRunsWithBuiltArgumentsAndStopIsIntentional()
    {
        using var rig = new BypassRig();
        rig.Bootstrap.EnsureInitialized();
        rig.InstallWinwsStandIn();
        rig.ExcludeList.SetDomainsFromText("https://Bank.example/login, *.gov.example");
        rig.FilterModes.SetGameFilterMode(GameFilterMode.UdpOnly);
        var received = new ConcurrentQueue<string>();
        var exits = new ConcurrentQueue<WinwsProcessExitEventArgs>();
        // Handlers are attached before Start so that no early log line or exit event is missed.
        rig.Process.LogReceived += (_, line) => received.Enqueue(line);
        rig.Process.ProcessExited += (_, e) => exits.Enqueue(e);

        rig.Process.Start(rig.Arguments.Build(General(rig)));

        Assert.True(await rig.Process.WaitForProcessAsync(TimeSpan.FromSeconds(10), CancellationToken.None));
        Assert.True(rig.Process.IsManagedProcessRunning);
        var log = string.Join("\n", rig.Process.GetRecentLogs());
        Assert.Contains(string.Format(AppCopy.WinwsLog.DesyncProfiles, 4), log);
        Assert.Contains(string.Format(AppCopy.WinwsLog.HostlistLoaded, "list-general.txt", 13), log);
        Assert.Contains(string.Format(AppCopy.WinwsLog.HostlistLoaded, "list-exclude-user.txt", 2), log);
        Assert.Contains(string.Format(AppCopy.WinwsLog.IpsetLoaded, "ipset-all.txt", 5), log);
        Assert.Contains(AppCopy.WinwsLog.WinDivertReady, log);
        var arguments = rig.Process.GetRecentLogs().Single(l => l.Contains("arguments:"));
        // With UdpOnly the UDP filter ends in 1024-65535 while the TCP filter keeps 12 as its last
        // entry; in the test without a game filter, both end in 12.
        Assert.Contains("--wf-tcp=80,443,12 --wf-udp=443,50000-50100,1024-65535", arguments);
        Assert.Contains($"--hostlist={rig.Paths.ListsDirectory}{Path.DirectorySeparatorChar}list-general.txt", arguments);
        // Splitting on the flag gives one piece more than the number of times it occurs, so this
        // requires exactly four exclude flags.
        Assert.Equal(4, arguments.Split("--hostlist-exclude=").Length - 1);
        // Every line kept in the recent log must also have been raised through LogReceived.
        Assert.Equal(rig.Process.GetRecentLogs().Count, received.Count);
        // The same output also reaches the file log under the winws name.
        Assert.Contains(rig.FileLog.ReadRecentLines("winws", 50), l => l.EndsWith(AppCopy.WinwsLog.WinDivertReady));

        // A stop requested through StopAsync has to come back as an intentional exit in the event
        // awaited below.
        await rig.Process.StopAsync();

        Assert.False(rig.Process.IsManagedProcessRunning);
        var exit = await WaitForExitEventAsync(exits);
        Assert.True(exit.WasIntentional);
    }

    [Fact]
    public async Task UnexpectedExitIsReportedAsCrash()
    {
        using var rig = new BypassRig();
        rig.Bootstrap.EnsureInitialized();
        rig.InstallWinwsStandIn();
        var exits = new ConcurrentQueue<WinwsProcessExitEventArgs>();
        rig.Process.ProcessExited += (_, e) => exits.Enqueue(e);
        Environment.SetEnvironmentVariable("WINWS_STUB_EXIT_CODE", "3");
        try
        {
            rig.Process.Start(rig.Arguments.Build(General(rig)));
        }
        finally
        {
            Environment.SetEnvironmentVariable("WINWS_STUB_EXIT_CODE", null);
        }

        var exit = await WaitForExitEventAsync(exits);

        Assert.False(exit.WasIntentional);
        Assert.Equal(3, exit.ExitCode);
        Assert.False(rig.Process.IsManagedProcessRunning);
        Assert.False(await rig.Process.WaitForProcessAsync(TimeSpan.FromSeconds(1), CancellationToken.None));
    }

    [Fact]
    public void WithoutExclusionsOrGameFilterNoExcludeIsAddedAndGamePortsAreUnused()
    {
        using var rig = new BypassRig();
        rig.Bootstrap.EnsureInitialized();

        var arguments = rig.Arguments.Build(General(rig));

        Assert.DoesNotContain("--hostlist-exclude", arguments);
        Assert.DoesNotContain("%", arguments);
        Assert.Contains("--wf-tcp=80,443,12 --wf-udp=443,50000-50100,12", arguments);
    }

    /// <summary>
    /// Polls every 100 ms for at most 100 rounds, about 10 seconds. Assert.Single then fails both
    /// when no event arrived and when more than one did.
    /// </summary>
    private static async Task<WinwsProcessExitEventArgs> WaitForExitEventAsync(ConcurrentQueue<WinwsProcessExitEventArgs> exits)
    {
        for (var i = 0; i < 100 && exits.IsEmpty; i++)
            await Task.Delay(100);
        return Assert.Single(exits);
    }
}
