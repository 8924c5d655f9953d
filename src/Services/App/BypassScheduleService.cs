/*
 * Starts and stops the bypass at the start and stop times from the settings, each compared to the
 * local clock to the minute. Start arms a one-shot timer for 30 seconds, and each TickAsync reads
 * the settings, acts, and then calls ScheduleNext to re-arm for the top of the next minute, so
 * only one tick is pending while the service is started. Stop and Dispose clear the started flag
 * under the same lock that ScheduleNext takes, so no tick re-arms after them. Two date fields
 * limit the schedule to one start and one stop per calendar day.
 */
using Detour.Core.Localization;
using Detour.Models.App;
using Detour.Models.Zapret;
using Detour.Services.Zapret;

namespace Detour.Services.App;

/// <summary>
/// Автоматический запуск/остановка bypass по расписанию (HH:mm).
/// </summary>
public sealed class BypassScheduleService : IBypassScheduleService, IDisposable
{
    private readonly IAppSettingsService _settingsService;
    private readonly IZapretStatusService _statusService;
    private readonly IWinwsProcessService _processService;
    private readonly IZapretRunnerService _runnerService;
    private readonly IZapretStrategyService _strategyService;
    private readonly ITrayIconService _trayIconService;
    private readonly IEventHistoryService _eventHistoryService;
    /// <summary>
    /// Guards _timer and _isStarted between ScheduleNext, which swaps in a new timer, and Stop,
    /// which disposes it.
    /// </summary>
    private readonly object _timerLock = new();
    private Timer? _timer;
    private bool _isStarted;
    /// <summary>
    /// Day of the last scheduled start, set only after StartBypassAsync returns, so a start that is
    /// skipped or throws can be retried by a later tick in the same minute.
    /// </summary>
    private DateOnly? _lastStartDate;
    /// <summary>
    /// Day of the last scheduled stop, so several ticks inside the stop minute stop the bypass only
    /// once.
    /// </summary>
    private DateOnly? _lastStopDate;

    public BypassScheduleService(
        IAppSettingsService settingsService,
        IZapretStatusService statusService,
        IWinwsProcessService processService,
        IZapretRunnerService runnerService,
        IZapretStrategyService strategyService,
        ITrayIconService trayIconService,
        IEventHistoryService eventHistoryService)
    {
        _settingsService = settingsService;
        _statusService = statusService;
        _processService = processService;
        _runnerService = runnerService;
        _strategyService = strategyService;
        _trayIconService = trayIconService;
        _eventHistoryService = eventHistoryService;
    }

    public void Start()
    {
        _isStarted = true;
        // The first check comes 30 seconds after Start, and later checks follow minute boundaries.
        ScheduleNext(TimeSpan.FromSeconds(30));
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
    /// Callers pass the delay: 30 seconds from Start, or the seconds left in the current minute
    /// from TickAsync. For example, a tick ending at 12:00:07 passes 53 seconds, so the next tick
    /// runs at 12:01:00.
    /// </summary>
    private void ScheduleNext(TimeSpan delay)
    {
        lock (_timerLock)
        {
            // A tick that ends after Stop or Dispose re-arms nothing.
            if (!_isStarted)
            {
                return;
            }

            _timer?.Dispose();
            // A period of Timeout.InfiniteTimeSpan makes the timer fire once, and the task from
            // TickAsync is discarded, so TickAsync catches its own errors.
            _timer = new Timer(_ => _ = TickAsync(), null, delay, Timeout.InfiniteTimeSpan);
        }
    }

    private async Task TickAsync()
    {
        try
        {
            var settings = _settingsService.Get();
            // With the schedule off, the tick does nothing, but the finally block still re-arms
            // the timer, so turning the schedule on takes effect within a minute.
            if (!settings.EnableBypassSchedule)
            {
                return;
            }

            var now = DateTime.Now;
            var today = DateOnly.FromDateTime(now);
            // The bypass counts as running if the status service reports it or a managed process
            // exists. This is read once per tick and used by both checks below.
            var isRunning = _statusService.GetStatus().IsBypassRunning || _processService.IsManagedProcessRunning;

            // Starts only in the start minute, once per day, and only when nothing is running. For
            // example, with "08:15" set and no start yet today, a tick at 08:15:00 starts the
            // bypass.
            if (TryParseTime(settings.ScheduleStartTime, out var startTime) &&
                IsWithinMinute(now.TimeOfDay, startTime) &&
                _lastStartDate != today &&
                !isRunning)
            {
                var strategy = ResolveStrategy(settings);
                // With no strategy available, nothing starts and the date stays unset.
                if (strategy is not null)
                {
                    await _runnerService.StartBypassAsync(strategy);
                    _lastStartDate = today;
                    var message = LocalizationServiceHolder.Strings.Schedule.Started;
                    _trayIconService.ShowNotification("Detour", message, AppNotificationKind.Info);
                    _eventHistoryService.Add(AppCopy.Events.CategorySchedule, message);
                }
            }

            // Stops only in the stop minute, once per day, and only when the bypass counts as
            // running.
            if (TryParseTime(settings.ScheduleStopTime, out var stopTime) &&
                IsWithinMinute(now.TimeOfDay, stopTime) &&
                _lastStopDate != today &&
                isRunning)
            {
                await _runnerService.StopBypassAsync();
                _lastStopDate = today;
                var message = LocalizationServiceHolder.Strings.Schedule.Stopped;
                _trayIconService.ShowNotification("Detour", message, AppNotificationKind.Info);
                _eventHistoryService.Add(AppCopy.Events.CategorySchedule, message);
            }
        }
        catch
        {
            // silent in background
        }
        finally
        {
            // Re-armed for the start of the next minute, so the small delay each tick adds never
            // carries a tick past a whole minute.
            ScheduleNext(TimeSpan.FromSeconds(60 - DateTime.Now.Second));
        }
    }

    private static bool TryParseTime(string? value, out TimeSpan time)
    {
        // On an empty or unparsable value, time stays zero and false is returned, so the caller
        // skips that check.
        time = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Trimming lets a value such as " 08:15 " still parse.
        return TimeSpan.TryParse(value.Trim(), out time);
    }

    private static bool IsWithinMinute(TimeSpan current, TimeSpan target)
    {
        // Seconds and fractions are ignored, so any time from 08:15:00 through 08:15:59 matches a
        // target of 08:15.
        return current.Hours == target.Hours && current.Minutes == target.Minutes;
    }

    private BypassStrategy? ResolveStrategy(AppSettings settings)
    {
        // The favorite id is tried first, then the last used id, each matched ignoring case, and
        // then the first strategy in the list. The result is null only when the list is empty.
        var strategies = _strategyService.GetStrategies();
        return strategies.FirstOrDefault(s =>
                   !string.IsNullOrWhiteSpace(settings.FavoriteStrategyId) &&
                   s.Id.Equals(settings.FavoriteStrategyId, StringComparison.OrdinalIgnoreCase))
               ?? strategies.FirstOrDefault(s =>
                   !string.IsNullOrWhiteSpace(settings.LastStrategyId) &&
                   s.Id.Equals(settings.LastStrategyId, StringComparison.OrdinalIgnoreCase))
               ?? strategies.FirstOrDefault();
    }
}
