using Detour.Core.Localization;
using Detour.Models.Zapret;
using Detour.Services.Zapret;

namespace Detour.Services.App;

public sealed class QuickFixService(
    IZapretPreflightService preflight,
    ICurlAvailabilityService curlAvailability,
    IZapretStatusService statusService,
    IWinwsProcessService processService,
    IZapretStrategyPickerService strategyPicker,
    IZapretStrategyService strategyService,
    IAppSettingsService appSettingsService,
    IZapretConnectivityService connectivityService) : IQuickFixService
{
    public async Task<QuickFixResult> RunAsync(IProgress<string>? progress = null, CancellationToken cancellationToken = default)
    {
        var log = new List<string>();

        progress?.Report(AppCopy.QuickFix.CheckingEnvironment);
        var blocking = preflight.RunChecks().Where(c => c.IsBlocking).Select(c => $"{c.Title}: {c.Message}").ToList();
        if (blocking.Count > 0)
        {
            // The summary lists the blocking items, since it is all the caller shows.
            log.AddRange(blocking);
            return new QuickFixResult(false, string.Join(Environment.NewLine, [AppCopy.QuickFix.FixBlockingIssues, .. blocking]), null, log);
        }

        curlAvailability.Refresh();
        if (!curlAvailability.IsAvailable)
            return new QuickFixResult(false, AppCopy.QuickFix.CurlRequired, null, log);

        BypassStrategy? strategy;
        if (!statusService.GetStatus().IsBypassRunning && !processService.IsManagedProcessRunning)
        {
            log.Add(AppCopy.QuickFix.BypassNotRunningLog);
            progress?.Report(AppCopy.QuickFix.PickingStrategy);
            // The default options apply the first working strategy and leave it running.
            var pick = await strategyPicker.PickBestStrategyAsync(progress, cancellationToken);
            log.AddRange(pick.AttemptLog);
            if (pick.Strategy is null)
                return new QuickFixResult(false, AppCopy.QuickFix.AutoPickFailed, null, log);

            strategy = pick.Strategy;
            log.Add(string.Format(AppCopy.QuickFix.StrategyPickedLog, strategy.DisplayName));
        }
        else
        {
            progress?.Report(AppCopy.QuickFix.BypassAlreadyActive);
            log.Add(AppCopy.QuickFix.BypassActiveLog);
            var lastId = appSettingsService.Get().LastStrategyId;
            strategy = strategyService.GetStrategies().FirstOrDefault(s => s.Id.Equals(lastId, StringComparison.OrdinalIgnoreCase));
        }

        progress?.Report(AppCopy.QuickFix.CheckingConnectivity);
        var check = await connectivityService.RunQuickCheckAsync(cancellationToken);
        if (!check.DiscordOk || !check.YouTubeOk)
            return new QuickFixResult(false, AppCopy.QuickFix.ConnectivityFailed, strategy, log);

        var summary = string.Format(AppCopy.QuickFix.SuccessSummary, strategy?.DisplayName ?? AppCopy.QuickFix.CurrentStrategy);
        log.Add(summary);
        return new QuickFixResult(true, summary, strategy, log);
    }
}
