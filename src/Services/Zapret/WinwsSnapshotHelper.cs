using Detour.Models.Zapret;
using Detour.Services.App;

namespace Detour.Services.Zapret;

/// <summary>
/// The bypass as it stood before an auto-pick: the strategy winws was running (null when stopped)
/// and the saved last strategy, which every test start overwrites.
/// </summary>
public sealed record WinwsSnapshot(BypassStrategy? RunningStrategy, string? LastStrategyId);

public static class WinwsSnapshotHelper
{
    /// <summary>
    /// The runner saves each started strategy as LastStrategyId, so a running managed winws runs that
    /// one.
    /// </summary>
    public static WinwsSnapshot Capture(IWinwsProcessService processService, IAppSettingsService settingsService, IZapretStrategyService strategyService)
    {
        var lastId = settingsService.Get().LastStrategyId;
        var running = processService.IsManagedProcessRunning
            ? strategyService.GetStrategies().FirstOrDefault(s => s.Id.Equals(lastId, StringComparison.OrdinalIgnoreCase))
            : null;
        return new WinwsSnapshot(running, lastId);
    }

    /// <summary>
    /// Called once the picked strategies are stopped: restarts the earlier strategy, if one ran, and
    /// puts the saved last strategy back.
    /// </summary>
    public static async Task RestoreAsync(WinwsSnapshot snapshot, IZapretRunnerService runnerService, IAppSettingsService settingsService)
    {
        if (snapshot.RunningStrategy is not null)
            await runnerService.StartBypassAsync(snapshot.RunningStrategy);

        settingsService.Update(settings => settings.LastStrategyId = snapshot.LastStrategyId);
    }
}
