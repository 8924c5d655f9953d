using Detour.Core.Localization;
using Detour.Models.App;
using Detour.Models.Zapret;
using Detour.Services.Zapret;

namespace Detour.Services.App;

public sealed class BypassHealthMonitorService : IBypassHealthMonitorService, IDisposable
{
    private readonly IAppSettingsService _settingsService;
    private readonly IZapretStatusService _statusService;
    private readonly IWinwsProcessService _processService;
    private readonly IZapretConnectivityService _connectivityService;
    private readonly IZapretRunnerService _runnerService;
    private readonly IZapretStrategyService _strategyService;
    private readonly ISmartNotificationService _smartNotifications;
    private readonly IStabilityHistoryService _stabilityHistoryService;
    private readonly IStrategyHistoryService _strategyHistoryService;
    private readonly IEventHistoryService _eventHistoryService;
    private readonly ITrialUsageService _trialUsage;

    private readonly object _timerLock = new();
    private System.Threading.Timer? _timer;
    private bool _isStarted;
    private int _isChecking;

    public BypassHealthMonitorService(
        IAppSettingsService settingsService,
        IZapretStatusService statusService,
        IWinwsProcessService processService,
        IZapretConnectivityService connectivityService,
        IZapretRunnerService runnerService,
        IZapretStrategyService strategyService,
        ISmartNotificationService smartNotifications,
        IStabilityHistoryService stabilityHistoryService,
        IStrategyHistoryService strategyHistoryService,
        IEventHistoryService eventHistoryService,
        ITrialUsageService trialUsage)
    {
        _settingsService = settingsService;
        _statusService = statusService;
        _processService = processService;
        _connectivityService = connectivityService;
        _runnerService = runnerService;
        _strategyService = strategyService;
        _smartNotifications = smartNotifications;
        _stabilityHistoryService = stabilityHistoryService;
        _strategyHistoryService = strategyHistoryService;
        _eventHistoryService = eventHistoryService;
        _trialUsage = trialUsage;
    }

    public void Start()
    {
        _isStarted = true;
        ScheduleNext(TimeSpan.FromMinutes(1));
    }

    public void Stop()
    {
        lock (_timerLock)
        {
            _isStarted = false;
            _timer?.Dispose();
            _timer = null;
        }
    }

    public void Dispose()
    {
        Stop();
    }

    /// <summary>
    /// A pass that ends after Stop or Dispose schedules nothing, so the monitor stays stopped.
    /// </summary>
    private void ScheduleNext(TimeSpan delay)
    {
        lock (_timerLock)
        {
            if (!_isStarted)
            {
                return;
            }

            _timer?.Dispose();
            _timer = new System.Threading.Timer(
                _ => _ = RunCheckAsync(),
                state: null,
                dueTime: delay,
                period: System.Threading.Timeout.InfiniteTimeSpan);
        }
    }

    private async Task RunCheckAsync()
    {
        if (Interlocked.CompareExchange(ref _isChecking, 1, 0) != 0)
        {
            return;
        }

        try
        {
            var settings = _settingsService.Get();
            _trialUsage.TickBypassSession();

            var status = _statusService.GetStatus();
            if (!status.IsBypassRunning && !_processService.IsManagedProcessRunning)
            {
                return;
            }

            if (_trialUsage.IsTrialActive() && _trialUsage.IsBypassQuotaExhausted())
            {
                await _runnerService.StopBypassAsync();
                _trialUsage.OnBypassStopped();
                _smartNotifications.NotifyAlways(
                    "Detour",
                    string.Format(FeatureCopy.Trial.BypassDailyLimit, 2),
                    AppNotificationKind.Warning);
                return;
            }

            if (!settings.EnableHealthMonitor)
            {
                return;
            }

            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2));
            var result = await _connectivityService.RunHealthCheckAsync(cts.Token);
            _stabilityHistoryService.Record(
                result.DiscordOk,
                result.TelegramOk,
                true,
                result.DiscordLatencyMs,
                result.TelegramLatencyMs);
            var resultKey = $"{result.DiscordOk}:{result.TelegramOk}:{result.AllOk}";
            var title = string.Format(AppCopy.HealthMonitor.MonitoringTitle, "Detour");

            if (result.AllOk)
            {
                var healthyStrategy = ResolveStrategy(settings);
                if (healthyStrategy is not null)
                {
                    _strategyHistoryService.RecordSuccess(healthyStrategy.Id, healthyStrategy.DisplayName);
                }

                _smartNotifications.NotifyOnChange(
                    "health-connectivity",
                    resultKey,
                    title,
                    FeatureCopy.Health.Recovered,
                    AppNotificationKind.Success);
                return;
            }

            var message = string.Format(
                AppCopy.HealthMonitor.ConnectivityLost,
                result.DiscordMessage,
                result.TelegramMessage);

            if (_smartNotifications.NotifyOnChange(
                    "health-connectivity",
                    resultKey,
                    title,
                    message,
                    AppNotificationKind.Warning))
            {
                _eventHistoryService.Add(AppCopy.Events.CategoryMonitor, message);
            }

            if (!settings.HealthMonitorAutoRestart && !settings.EnableAdaptiveStrategy)
            {
                return;
            }

            var lastStrategyId = settings.LastStrategyId;
            var currentId = lastStrategyId ?? settings.FavoriteStrategyId ?? string.Empty;
            BypassStrategy? strategy = null;

            if (settings.EnableAdaptiveStrategy)
            {
                var strategies = _strategyService.GetStrategies();
                strategy = _strategyHistoryService.GetNextAlternate(currentId, strategies);
                if (strategy is not null
                    && !strategy.Id.Equals(currentId, StringComparison.OrdinalIgnoreCase))
                {
                    _settingsService.Update(s =>
                    {
                        s.LastStrategyId = strategy.Id;
                    });
                }
                else
                {
                    strategy = null;
                }
            }

            if (strategy is null)
            {
                if (!settings.HealthMonitorAutoRestart)
                {
                    return;
                }

                strategy = ResolveStrategy(settings);
            }

            if (strategy is null)
            {
                return;
            }

            // The restart gets its own two minutes, whatever the check above took of them.
            cts.CancelAfter(TimeSpan.FromMinutes(2));
            try
            {
                await _runnerService.StopBypassAsync(cts.Token);
                await Task.Delay(1500, cts.Token);
                await _runnerService.StartBypassAsync(strategy, cts.Token);
            }
            catch (Exception ex)
            {
                // The bypass is down now: the user is told, and the saved strategy stays the one that ran.
                _settingsService.Update(s => s.LastStrategyId = lastStrategyId);
                var failedMessage = string.Format(AppCopy.Bypass.AutoRestartFailed, ex.Message);
                _smartNotifications.NotifyAlways("Detour", failedMessage, AppNotificationKind.Error);
                _eventHistoryService.Add(AppCopy.Events.CategoryMonitor, failedMessage);
                return;
            }

            var switchedStrategy = settings.EnableAdaptiveStrategy
                && !strategy.Id.Equals(currentId, StringComparison.OrdinalIgnoreCase);

            var restartMessage = switchedStrategy
                ? string.Format(AppCopy.HealthMonitor.SwitchedStrategy, strategy.DisplayName)
                : string.Format(AppCopy.HealthMonitor.RestartedStrategy, strategy.DisplayName);

            _smartNotifications.NotifyAlways("Detour", restartMessage, AppNotificationKind.Warning);
            _eventHistoryService.Add(AppCopy.Events.CategoryMonitor, restartMessage);
        }
        catch
        {
            // Best-effort monitoring only.
        }
        finally
        {
            Interlocked.Exchange(ref _isChecking, 0);
            var minutes = Math.Max(1, _settingsService.Get().HealthMonitorIntervalMinutes);
            ScheduleNext(TimeSpan.FromMinutes(minutes));
        }
    }

    private BypassStrategy? ResolveStrategy(AppSettings settings)
    {
        var strategies = _strategyService.GetStrategies();
        return strategies.FirstOrDefault(s =>
                   !string.IsNullOrWhiteSpace(settings.LastStrategyId)
                   && s.Id.Equals(settings.LastStrategyId, StringComparison.OrdinalIgnoreCase))
               ?? strategies.FirstOrDefault(s =>
                   !string.IsNullOrWhiteSpace(settings.FavoriteStrategyId)
                   && s.Id.Equals(settings.FavoriteStrategyId, StringComparison.OrdinalIgnoreCase))
               ?? strategies.FirstOrDefault();
    }
}
