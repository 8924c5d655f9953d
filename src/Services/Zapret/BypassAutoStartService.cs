using Detour.Core.Localization;
using Detour.Services.App;

namespace Detour.Services.Zapret;

/// <summary>
/// The bypass start when the program opens. The strategy is chosen the way the tray does it: the
/// chosen ISP profile's best, then the favourite, the last started, the first in the catalog. A
/// failure goes to the event history instead of escaping, since a throw would skip the rest of
/// start-up.
/// </summary>
public sealed class BypassAutoStartService(
    IAppSettingsService appSettingsService,
    IZapretStatusService statusService,
    IZapretStrategyService strategyService,
    IProviderProfileService providerProfileService,
    IZapretRunnerService runnerService,
    IStrategyHistoryService strategyHistoryService,
    IEventHistoryService eventHistoryService) : IBypassAutoStartService
{
    public async Task TryAutoStartAsync()
    {
        try
        {
            var settings = appSettingsService.Get();
            if (!settings.AutoStartBypassOnLaunch)
                return;

            var status = statusService.GetStatus();
            if (status.IsBypassRunning || status.IsServiceRunning)
                return;

            var strategies = strategyService.GetStrategies();
            var profile = providerProfileService.GetById(settings.SelectedProviderId);
            var strategy = (profile is null ? null : providerProfileService.ResolveBestStrategy(profile, strategies))
                           ?? strategies.FirstOrDefault(s => s.Id.Equals(settings.FavoriteStrategyId, StringComparison.OrdinalIgnoreCase))
                           ?? strategies.FirstOrDefault(s => s.Id.Equals(settings.LastStrategyId, StringComparison.OrdinalIgnoreCase))
                           ?? strategies.FirstOrDefault();
            if (strategy is null)
            {
                eventHistoryService.Add(AppCopy.Events.CategoryBypass, AppCopy.Tray.NoStrategyAvailable);
                return;
            }

            await runnerService.StartBypassAsync(strategy);
            strategyHistoryService.RecordSuccess(strategy.Id, strategy.DisplayName);
            eventHistoryService.Add(
                AppCopy.Events.CategoryBypass,
                string.Format(AppCopy.Tray.BypassStarted, strategy.DisplayName));
        }
        catch (Exception ex)
        {
            eventHistoryService.Add(AppCopy.Events.CategoryBypass, ex.Message);
        }
    }
}
