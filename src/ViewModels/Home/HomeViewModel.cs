/*
 * Drives the home dashboard by mirroring bypass state from the status service, the process service
 * and a shared BypassViewModel into bindable properties. It exposes quick start and stop, a
 * cancellable quick-fix setup, a Telegram-only mode and a connectivity check as commands, and
 * fills observable collections for connectivity tiles, stability samples, strategy history and
 * recent events. Start and stop are delegated to BypassViewModel's own commands after a strategy
 * is selected there, and success is judged by its ErrorMessage. Constructor subscriptions feed
 * refreshes back in, with status and event-history notifications posted to the WPF dispatcher.
 * IsBusy and IsBypassActive gate the commands through NotifyQuickCommands, and Dispose detaches
 * all four handlers and cancels any running quick fix.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Core.Ui;
using Detour.Infrastructure.Navigation;
using Detour.Models.App;
using Detour.Models.Home;
using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.Services.Telegram;
using Detour.Services.Zapret;
using Detour.ViewModels.Bypass;

namespace Detour.ViewModels.Home;

public sealed partial class HomeViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Number of most recent stability samples loaded into StabilitySamples on each dashboard
    /// refresh.
    /// </summary>
    private const int DashboardStabilitySampleCount = 60;

    private readonly INavigationCoordinator _navigationCoordinator;
    private readonly IZapretStatusService _statusService;
    private readonly IWinwsProcessService _processService;
    private readonly IZapretStrategyService _strategyService;
    private readonly IAppSettingsService _appSettingsService;
    private readonly IAppStatusNotifier _statusNotifier;
    private readonly IQuickFixService _quickFixService;
    private readonly IZapretConnectivityService _connectivityService;
    private readonly ICurlAvailabilityService _curlAvailability;
    private readonly IStabilityHistoryService _stabilityHistoryService;
    private readonly IStrategyHistoryService _strategyHistoryService;
    private readonly IZapretRunnerService _runnerService;
    private readonly ITelegramProxyRunnerService _telegramRunnerService;
    private readonly IEventHistoryService _eventHistoryService;
    private readonly ITrayIconService _trayIconService;
    private readonly BypassViewModel _bypassViewModel;
    private readonly ILocalizationService _localizationService;
    private readonly IErrorGuideService _errorGuide;
    private readonly ITrialUsageService _trialUsage;
    /// <summary>
    /// Exists only while RunQuickFixAsync runs; CancelOperation and Dispose cancel through it, and
    /// that method's finally block disposes and clears it.
    /// </summary>
    private CancellationTokenSource? _operationCts;
    private bool _isDisposed;
    /// <summary>
    /// Lets OnViewLoaded start the first network check only once, even if the view is loaded again.
    /// </summary>
    private bool _connectivityLoaded;
    /// <summary>
    /// Holds 0 or 1 and is swapped atomically by OnStatusChanged, so a burst of StatusChanged
    /// events leaves at most one refresh pending on the dispatcher.
    /// </summary>
    private int _statusRefreshQueued;

    public ObservableCollection<string> DescriptionPoints { get; } = new();
    public ObservableCollection<SupportedServiceChip> SupportedServices { get; } = new();
    public ObservableCollection<AppEventEntry> EventHistory { get; } = new();
    public ObservableCollection<ConnectivityStatusItem> ConnectivityItems { get; } = new();
    public ObservableCollection<StabilitySample> StabilitySamples { get; } = new();
    public ObservableCollection<StrategyHistoryEntry> StrategyHistory { get; } = new();

    /// <summary>
    /// Null while the bypass error message is blank; otherwise whatever the error guide service
    /// resolves for that message.
    /// </summary>
    [ObservableProperty]
    private ErrorGuideItem? _activeErrorGuide;

    /// <summary>
    /// Starts true and is recomputed by RefreshDashboard as "strategy history is empty".
    /// </summary>
    [ObservableProperty]
    private bool _showStrategyHistoryHint = true;

    [ObservableProperty]
    private string _statusText = AppCopy.Home.CheckingStatus;

    [ObservableProperty]
    private bool _isBypassActive;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isConnectivityRefreshing;

    [ObservableProperty]
    private string? _operationProgress;

    /// <summary>
    /// True only from the start of RunQuickFixAsync until CancelOperation or its finally block; the
    /// attribute re-evaluates CancelOperationCommand on each change.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CancelOperationCommand))]
    private bool _canCancelOperation;

    [ObservableProperty]
    private string _curlStatusText = string.Empty;

    [ObservableProperty]
    private bool _isCurlAvailable;

    public string LiveStatusTitle => FeatureCopy.Home.LiveStatusTitle;
    /// <summary>
    /// Computed on every read, so RefreshTrialHint must raise a change notification for bindings to
    /// pick up a new quota.
    /// </summary>
    public string TrialQuotaHint => _trialUsage.GetBypassQuotaHint();
    public string EventHistoryTitle => AppCopy.Home.EventHistoryTitle;
    public string EventHistoryEmpty => AppCopy.Home.EventHistoryEmpty;
    public string DescriptionLead => AppCopy.Home.DescriptionLead;
    public string TelegramOnlyLabel => AppCopy.Home.TelegramOnlyLabel;
    public string TelegramOnlyHint => AppCopy.Home.TelegramOnlyHint;
    /// <summary>
    /// Not raised automatically when EventHistory changes; RefreshEventHistory raises it after each
    /// rebuild.
    /// </summary>
    public bool ShowEventHistoryEmpty => EventHistory.Count == 0;
    public string ConnectivityTitle => AppCopy.Home.ConnectivityTitle;
    public string StabilityTitle => AppCopy.Home.StabilityTitle;
    public string StabilityHint => AppCopy.Home.StabilityHint;
    public string StrategiesTitle => AppCopy.Home.StrategiesTitle;
    public string StrategiesHint => AppCopy.Home.StrategiesHint;
    public string SmartSetupTitle => AppCopy.Home.SmartSetupTitle;
    public string SmartSetupHint => AppCopy.Home.SmartSetupHint;
    public string QuickStartLabel => AppCopy.Home.QuickStart;
    public string QuickStopLabel => AppCopy.Home.QuickStop;
    public string RefreshLabel => AppCopy.Home.Refresh;
    public string ConfigureLabel => AppCopy.Home.Configure;
    public string CancelLabel => AppCopy.Home.Cancel;

    public HomeViewModel(
        INavigationCoordinator navigationCoordinator,
        IZapretStatusService statusService,
        IWinwsProcessService processService,
        IZapretStrategyService strategyService,
        IAppSettingsService appSettingsService,
        IAppStatusNotifier statusNotifier,
        IQuickFixService quickFixService,
        IZapretConnectivityService connectivityService,
        ICurlAvailabilityService curlAvailability,
        IStabilityHistoryService stabilityHistoryService,
        IStrategyHistoryService strategyHistoryService,
        IZapretRunnerService runnerService,
        ITelegramProxyRunnerService telegramRunnerService,
        IEventHistoryService eventHistoryService,
        ITrayIconService trayIconService,
        BypassViewModel bypassViewModel,
        ILocalizationService localizationService,
        IErrorGuideService errorGuide,
        ITrialUsageService trialUsage)
    {
        _navigationCoordinator = navigationCoordinator;
        _statusService = statusService;
        _processService = processService;
        _strategyService = strategyService;
        _appSettingsService = appSettingsService;
        _statusNotifier = statusNotifier;
        _quickFixService = quickFixService;
        _connectivityService = connectivityService;
        _curlAvailability = curlAvailability;
        _stabilityHistoryService = stabilityHistoryService;
        _strategyHistoryService = strategyHistoryService;
        _runnerService = runnerService;
        _telegramRunnerService = telegramRunnerService;
        _eventHistoryService = eventHistoryService;
        _trayIconService = trayIconService;
        _bypassViewModel = bypassViewModel;
        _localizationService = localizationService;
        _errorGuide = errorGuide;
        _trialUsage = trialUsage;
        // These handlers are removed in Dispose; the status and bypass-property handlers also
        // return early once disposed.
        _statusNotifier.StatusChanged += OnStatusChanged;
        _bypassViewModel.PropertyChanged += OnBypassPropertyChanged;
        _localizationService.LanguageChanged += OnLanguageChanged;
        _eventHistoryService.Changed += OnEventHistoryChanged;

        // Tiles are keyed by the raw check name, which is what SetConnectivityItem later matches
        // against. With names "Telegram", "Other", "YouTube", the tiles come out as YouTube,
        // Telegram, Other, and then the bypass tile.
        foreach (var name in PreferServiceOrder(_connectivityService.GetQuickCheckNames()).ToList())
        {
            ConnectivityItems.Add(new ConnectivityStatusItem { Key = name, Name = name });
        }

        // Always the last tile; it is keyed "bypass" and reflects IsBypassActive rather than a
        // network probe.
        ConnectivityItems.Add(new ConnectivityStatusItem
        {
            Key = "bypass",
            Name = AppCopy.Home.ConnectivityBypass
        });

        // Everything here fills synchronously from services; the slower network check is deferred
        // to OnViewLoaded.
        RefreshDescriptionPoints();
        RefreshSupportedServices();
        RefreshEventHistory();
        RefreshStatus();
        RefreshCurlStatus();
        RefreshDashboard();
        RefreshTrialHint();
        RefreshErrorGuide(_bypassViewModel.ErrorMessage);
    }

    public void OnViewLoaded()
    {
        if (_connectivityLoaded)
        {
            return;
        }

        _connectivityLoaded = true;
        // Fire-and-forget is acceptable because RefreshConnectivityAsync catches its own
        // exceptions and reports them as notifications. Calling the method directly skips the
        // command's CanExecute.
        _ = RefreshConnectivityAsync();
    }

    /// <summary>
    /// CanQuickStart and CanQuickStop read IsBypassActive, so the commands must be re-evaluated
    /// whenever it changes.
    /// </summary>
    partial void OnIsBypassActiveChanged(bool value)
    {
        NotifyQuickCommands();
    }

    partial void OnIsBusyChanged(bool value)
    {
        NotifyQuickCommands();
    }

    /// <summary>
    /// Matches the entry's id case-insensitively against the current strategies, and an unknown id
    /// only warns. On a match it saves the strategy as both favorite and last, so ResolveStrategy
    /// picks it for the next quick start, then mirrors it into BypassViewModel and opens the
    /// "fixes" page.
    /// </summary>
    [RelayCommand]
    private void ApplyStrategyHistory(StrategyHistoryEntry entry)
    {
        var strategy = _strategyService.GetStrategies()
            .FirstOrDefault(s => s.Id.Equals(entry.StrategyId, StringComparison.OrdinalIgnoreCase));

        if (strategy is null)
        {
            Notify(AppCopy.Home.StrategyUnavailable, AppNotificationKind.Warning);
            return;
        }

        _appSettingsService.Update(settings =>
        {
            settings.FavoriteStrategyId = strategy.Id;
            settings.LastStrategyId = strategy.Id;
        });

        SyncBypassStrategy(strategy);
        Notify(string.Format(AppCopy.Home.StrategySelected, strategy.DisplayName), AppNotificationKind.Info);
        _navigationCoordinator.NavigateTo("fixes");
    }

    [RelayCommand]
    private void OpenStabilityDetail()
    {
        _navigationCoordinator.NavigateTo("stability");
    }

    [RelayCommand(CanExecute = nameof(CanQuickStart))]
    private async Task QuickStartAsync()
    {
        // Returns silently if bypass is already active when the command body runs.
        if (IsBypassActive)
        {
            return;
        }

        // Resolution order is favorite, then last used, then the first available strategy; null
        // means no strategies exist at all.
        var strategy = ResolveStrategy();
        if (strategy is null)
        {
            Notify(AppCopy.Home.NoStrategiesForStart, AppNotificationKind.Warning);
            return;
        }

        try
        {
            SyncBypassStrategy(strategy);
            // Failure is read from BypassViewModel.ErrorMessage after awaiting; a non-blank
            // message is shown and the refreshes below are skipped.
            await _bypassViewModel.StartCommand.ExecuteAsync(null);

            if (!string.IsNullOrWhiteSpace(_bypassViewModel.ErrorMessage))
            {
                Notify(_bypassViewModel.ErrorMessage, AppNotificationKind.Error);
                return;
            }

            // RefreshStatus recomputes IsBypassActive from all sources, and RefreshDashboard
            // reloads strategy history.
            RefreshStatus();
            RefreshDashboard();
        }
        catch (Exception ex)
        {
            Notify(ex.Message, AppNotificationKind.Error);
        }
    }

    [RelayCommand(CanExecute = nameof(CanQuickStop))]
    private async Task QuickStopAsync()
    {
        if (!IsBypassActive)
        {
            return;
        }

        try
        {
            await _bypassViewModel.StopCommand.ExecuteAsync(null);

            if (!string.IsNullOrWhiteSpace(_bypassViewModel.ErrorMessage))
            {
                Notify(_bypassViewModel.ErrorMessage, AppNotificationKind.Error);
                return;
            }

            // Only status is refreshed after stopping; the dashboard collections stay as they
            // were.
            RefreshStatus();
        }
        catch (Exception ex)
        {
            Notify(ex.Message, AppNotificationKind.Error);
        }
    }

    [RelayCommand(CanExecute = nameof(CanRunQuickFix))]
    private async Task RunQuickFixAsync()
    {
        // Created before the try so the finally block can always dispose it; setting
        // CanCancelOperation enables the Cancel command.
        _operationCts = new CancellationTokenSource();
        CanCancelOperation = true;
        try
        {
            IsBusy = true;
            OperationProgress = AppCopy.Home.SmartSetupInProgress;

            // Progress<T> captures the UI synchronization context at construction, so reports from
            // the service set OperationProgress on the UI thread.
            var progress = new Progress<string>(message => OperationProgress = message);
            var result = await _quickFixService.RunAsync(progress, _operationCts.Token);

            // The status refresh and the network check run whether or not the fix succeeded. The
            // check shares the same token, so a cancel during it also lands in the
            // OperationCanceledException branch.
            RefreshStatus();
            await RunConnectivityCheckAsync(_operationCts.Token);

            if (result.Success)
            {
                // A successful result with no strategy produces an empty name in the success text.
                var strategyName = result.Strategy?.DisplayName ?? string.Empty;
                Notify(string.Format(AppCopy.Tray.NotificationQuickFixSuccess, strategyName), AppNotificationKind.Success);
                _eventHistoryService.Add(AppCopy.Events.CategoryBypass, result.Summary);
            }
            else
            {
                Notify(result.Summary, AppNotificationKind.Warning);
            }
        }
        catch (OperationCanceledException)
        {
            Notify(AppCopy.Home.SmartSetupCancelled, AppNotificationKind.Info);
        }
        catch (Exception ex)
        {
            Notify(ex.Message, AppNotificationKind.Error);
        }
        finally
        {
            // This reset runs on success, failure and cancellation alike; clearing IsBusy
            // re-enables the quick commands through OnIsBusyChanged.
            _operationCts?.Dispose();
            _operationCts = null;
            CanCancelOperation = false;
            IsBusy = false;
            OperationProgress = null;
        }
    }

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void CancelOperation()
    {
        // Only signals the token, and RunQuickFixAsync's finally does the cleanup.
        // CanCancelOperation is cleared right away so the Cancel button disables after one click.
        _operationCts?.Cancel();
        CanCancelOperation = false;
    }

    [RelayCommand(CanExecute = nameof(CanStartTelegramOnly))]
    private async Task StartTelegramOnlyAsync()
    {
        // Stops the bypass first if either BypassViewModel or the process service reports it
        // running, then starts the Telegram runner. IsBusy blocks the quick commands meanwhile,
        // and failures surface only as exceptions.
        try
        {
            IsBusy = true;

            if (_bypassViewModel.IsRunning || _processService.IsManagedProcessRunning)
            {
                await _runnerService.StopBypassAsync();
            }

            await _telegramRunnerService.StartAsync();
            RefreshStatus();
            _eventHistoryService.Add(AppCopy.Events.CategoryTelegram, AppCopy.Home.TelegramOnlyStarted);
            Notify(AppCopy.Home.TelegramOnlyStarted, AppNotificationKind.Success);
        }
        catch (Exception ex)
        {
            Notify(ex.Message, AppNotificationKind.Error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanRefreshConnectivity))]
    private async Task RefreshConnectivityAsync()
    {
        try
        {
            IsConnectivityRefreshing = true;
            // Runs with no token, so the Cancel command cannot interrupt this check.
            await RunConnectivityCheckAsync(CancellationToken.None);
        }
        catch (Exception ex)
        {
            Notify(ex.Message, AppNotificationKind.Error);
        }
        finally
        {
            IsConnectivityRefreshing = false;
        }
    }

    [RelayCommand]
    private void RefreshStatus()
    {
        // IsBypassActive is true when any one of three sources reports running, and false only
        // when all three report stopped.
        var status = _statusService.GetStatus();
        IsBypassActive = _bypassViewModel.IsRunning || status.IsBypassRunning || _processService.IsManagedProcessRunning;
        StatusText = status.StatusSummary;
        UpdateBypassConnectivityItem();
        // Curl availability is re-probed on every status refresh.
        RefreshCurlStatus();
        NotifyQuickCommands();
    }
    /// <summary>
    /// Also blocked while BypassViewModel itself is busy; OnBypassPropertyChanged re-notifies the
    /// commands when its IsBusy changes.
    /// </summary>
    private bool CanQuickStart() => !IsBypassActive && !IsBusy && !_bypassViewModel.IsBusy;

    private bool CanQuickStop() => IsBypassActive && !IsBusy && !_bypassViewModel.IsBusy;

    private bool CanRunQuickFix() => !IsBusy;

    private bool CanStartTelegramOnly() => !IsBusy;

    private bool CanCancel() => CanCancelOperation;

    private bool CanRefreshConnectivity() => !IsConnectivityRefreshing;

    private void NotifyQuickCommands()
    {
        QuickStartCommand.NotifyCanExecuteChanged();
        QuickStopCommand.NotifyCanExecuteChanged();
        RunQuickFixCommand.NotifyCanExecuteChanged();
        StartTelegramOnlyCommand.NotifyCanExecuteChanged();
    }

    private void OnStatusChanged(object? sender, EventArgs e)
    {
        if (_isDisposed)
        {
            return;
        }

        // Exchange returns the previous value, and 1 means a refresh is already posted, so this
        // event is dropped. Three events arriving before the dispatcher runs therefore produce one
        // RefreshStatus.
        if (Interlocked.Exchange(ref _statusRefreshQueued, 1) != 0)
        {
            return;
        }

        // Posted at Background priority, behind higher-priority UI work. The flag is cleared
        // before refreshing, so an event that arrives during the refresh queues another one.
        Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            Interlocked.Exchange(ref _statusRefreshQueued, 0);
            if (!_isDisposed)
            {
                RefreshStatus();
            }
        }, DispatcherPriority.Background);
    }

    private void OnBypassPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_isDisposed)
        {
            return;
        }

        // Here IsBypassActive follows BypassViewModel alone until the next RefreshStatus combines
        // all three sources.
        if (e.PropertyName == nameof(BypassViewModel.IsRunning))
        {
            IsBypassActive = _bypassViewModel.IsRunning;
            UpdateBypassConnectivityItem();
        }

        if (e.PropertyName is nameof(BypassViewModel.IsRunning) or nameof(BypassViewModel.IsBusy))
        {
            NotifyQuickCommands();
        }

        // The error guide follows ErrorMessage and clears when the message becomes blank.
        if (e.PropertyName == nameof(BypassViewModel.ErrorMessage))
        {
            RefreshErrorGuide(_bypassViewModel.ErrorMessage);
        }
    }

    private void RefreshTrialHint()
    {
        OnPropertyChanged(nameof(TrialQuotaHint));
    }

    private void RefreshErrorGuide(string? message)
    {
        ActiveErrorGuide = string.IsNullOrWhiteSpace(message)
            ? null
            : _errorGuide.Resolve(message);
    }

    /// <summary>
    /// Lazily yields Discord, YouTube and Telegram first, in that order and with their original
    /// spelling, when present under a case-insensitive match, then every other name in input order.
    /// Only the first occurrence of a priority name is kept, while duplicates of other names pass
    /// through. The input is enumerated several times.
    /// </summary>
    private static IEnumerable<string> PreferServiceOrder(IEnumerable<string> names)
    {
        var priority = new[] { "Discord", "YouTube", "Telegram" };

        foreach (var p in priority)
        {
            if (names.Any(n => n.Equals(p, StringComparison.OrdinalIgnoreCase)))
            {
                yield return names.First(n => n.Equals(p, StringComparison.OrdinalIgnoreCase));
            }
        }

        foreach (var n in names)
        {
            if (!priority.Any(p => n.Equals(p, StringComparison.OrdinalIgnoreCase)))
            {
                yield return n;
            }
        }
    }

    /// <summary>
    /// Refresh runs before IsAvailable and StatusMessage are read, so both come from the same
    /// probe.
    /// </summary>
    private void RefreshCurlStatus()
    {
        _curlAvailability.Refresh();
        IsCurlAvailable = _curlAvailability.IsAvailable;
        CurlStatusText = _curlAvailability.StatusMessage;
    }

    /// <summary>
    /// Updates each tile whose key equals a result item's name and ignores names that have no tile.
    /// It then records one stability sample from the Discord and YouTube outcomes together with the
    /// current IsBypassActive, and reloads the dashboard so the new sample shows.
    /// </summary>
    private async Task RunConnectivityCheckAsync(CancellationToken cancellationToken)
    {
        var result = await _connectivityService.RunQuickCheckAsync(cancellationToken);

        foreach (var item in result.Items)
        {
            SetConnectivityItem(item.Name, item.IsOk, item.Message, item.LatencyMs);
        }

        UpdateBypassConnectivityItem();
        RefreshTrialHint();
        // Only the Discord and YouTube results, plus the bypass flag, go into stability history.
        _stabilityHistoryService.Record(
            result.DiscordOk,
            result.YouTubeOk,
            IsBypassActive,
            result.DiscordLatencyMs,
            result.YouTubeLatencyMs);
        RefreshDashboard();
    }

    /// <summary>
    /// Rebuilds both collections from scratch, with each clear and add raising a collection
    /// notification; because they are bound, this must run on the UI thread.
    /// </summary>
    private void RefreshDashboard()
    {
        StabilitySamples.Clear();
        foreach (var sample in _stabilityHistoryService.GetRecentSamples(DashboardStabilitySampleCount))
        {
            StabilitySamples.Add(sample);
        }

        StrategyHistory.Clear();
        foreach (var entry in _strategyHistoryService.GetRecent())
        {
            StrategyHistory.Add(entry);
        }

        ShowStrategyHistoryHint = StrategyHistory.Count == 0;
    }

    private void UpdateBypassConnectivityItem()
    {
        // Looks the bypass tile up by key and does nothing if it is absent.
        var item = ConnectivityItems.FirstOrDefault(i => i.Key == "bypass");
        if (item is null)
        {
            return;
        }

        item.IsOk = IsBypassActive;
        item.StatusText = IsBypassActive
            ? AppCopy.Status.BypassRunning
            : AppCopy.Status.BypassStoppedShort;
        // Shows the trial quota hint, or an empty string when there is none.
        item.DetailText = _trialUsage.GetBypassQuotaHint() ?? string.Empty;
        item.CheckedAtLocal = DateTime.Now;
    }

    private void SetConnectivityItem(string name, bool isOk, string? message, long? latencyMs = null)
    {
        var item = ConnectivityItems.FirstOrDefault(i => i.Key == name);
        if (item is null)
        {
            return;
        }

        item.IsOk = isOk;
        item.LatencyMs = latencyMs;
        item.CheckedAtLocal = DateTime.Now;
        // A failed check shows Unavailable whatever its latency. An OK result with 42 ms shows
        // PingMs formatted with 42, and an OK result with no latency shows Ok.
        item.StatusText = !isOk
            ? FeatureCopy.Home.Unavailable
            : latencyMs is long ms
                ? string.Format(FeatureCopy.Home.PingMs, ms)
                : FeatureCopy.Home.Ok;

        // CheckedAtLocal was set just above, so Value is present; the time is shown in 24-hour
        // HH:mm:ss.
        item.DetailText = string.Format(FeatureCopy.Home.CheckedAt, item.CheckedAtLocal.Value.ToString("HH:mm:ss"));
    }

    /// <summary>
    /// A blank favorite or last id skips that step. For example, if the favorite "a" no longer
    /// exists but the last id "b" does, the result is b.
    /// </summary>
    private BypassStrategy? ResolveStrategy()
    {
        var strategies = _strategyService.GetStrategies();
        var settings = _appSettingsService.Get();

        return strategies.FirstOrDefault(s => !string.IsNullOrWhiteSpace(settings.FavoriteStrategyId)
                                              && s.Id.Equals(settings.FavoriteStrategyId, StringComparison.OrdinalIgnoreCase))
               ?? strategies.FirstOrDefault(s => !string.IsNullOrWhiteSpace(settings.LastStrategyId)
                                                 && s.Id.Equals(settings.LastStrategyId, StringComparison.OrdinalIgnoreCase))
               ?? strategies.FirstOrDefault();
    }

    /// <summary>
    /// Prefers BypassViewModel's own instance with the same id, so SelectedStrategy is an item of
    /// its Strategies list, and falls back to the passed object.
    /// </summary>
    private void SyncBypassStrategy(BypassStrategy strategy)
    {
        _bypassViewModel.SelectedStrategy = _bypassViewModel.Strategies
            .FirstOrDefault(s => s.Id.Equals(strategy.Id, StringComparison.OrdinalIgnoreCase))
            ?? strategy;
    }

    private void OnEventHistoryChanged(object? sender, EventArgs e)
    {
        // Posted to the dispatcher so the bound collection is rebuilt on the UI thread, whatever
        // thread raised Changed.
        Application.Current?.Dispatcher.BeginInvoke(RefreshEventHistory);
    }

    private void RefreshEventHistory()
    {
        EventHistory.Clear();
        // Loads the 20 most recent entries into the list.
        foreach (var entry in _eventHistoryService.GetRecent(20))
        {
            EventHistory.Add(entry);
        }

        OnPropertyChanged(nameof(ShowEventHistoryEmpty));
    }

    /// <summary>
    /// Re-raises each label property so bindings re-read the localized text, and rebuilds the
    /// collections that hold translated strings. Only the bypass tile is renamed; service tiles
    /// keep their raw check names.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(DescriptionLead));
        OnPropertyChanged(nameof(EventHistoryTitle));
        OnPropertyChanged(nameof(EventHistoryEmpty));
        OnPropertyChanged(nameof(TelegramOnlyLabel));
        OnPropertyChanged(nameof(TelegramOnlyHint));
        RefreshEventHistory();
        RefreshDescriptionPoints();
        RefreshSupportedServices();
        OnPropertyChanged(nameof(ConnectivityTitle));
        OnPropertyChanged(nameof(LiveStatusTitle));
        OnPropertyChanged(nameof(StabilityTitle));
        OnPropertyChanged(nameof(StabilityHint));
        OnPropertyChanged(nameof(StrategiesTitle));
        OnPropertyChanged(nameof(StrategiesHint));
        OnPropertyChanged(nameof(SmartSetupTitle));
        OnPropertyChanged(nameof(SmartSetupHint));
        OnPropertyChanged(nameof(QuickStartLabel));
        OnPropertyChanged(nameof(QuickStopLabel));
        OnPropertyChanged(nameof(RefreshLabel));
        OnPropertyChanged(nameof(ConfigureLabel));
        OnPropertyChanged(nameof(CancelLabel));
        RefreshConnectivityItemNames();
        UpdateBypassConnectivityItem();
        RefreshTrialHint();
        RefreshErrorGuide(_bypassViewModel.ErrorMessage);
    }

    /// <summary>
    /// Rebuilds the four fixed description points in the current language.
    /// </summary>
    private void RefreshDescriptionPoints()
    {
        DescriptionPoints.Clear();
        DescriptionPoints.Add(AppCopy.Home.DescriptionPoint1);
        DescriptionPoints.Add(AppCopy.Home.DescriptionPoint2);
        DescriptionPoints.Add(AppCopy.Home.DescriptionPoint3);
        DescriptionPoints.Add(AppCopy.Home.DescriptionPoint4);
    }

    private void RefreshSupportedServices()
    {
        SupportedServices.Clear();
        SupportedServices.Add(CreateServiceChip(
            AppCopy.Home.ServiceDiscord, AppIcons.Discord, 88, 101, 242));
        SupportedServices.Add(CreateServiceChip(
            AppCopy.Home.ServiceYoutube, AppIcons.Youtube, 255, 59, 48));
        SupportedServices.Add(CreateServiceChip(
            AppCopy.Home.ServiceTelegram, AppIcons.TelegramService, 56, 168, 237));
    }

    /// <summary>
    /// Builds a chip from a brand RGB color and the first letter of the name, so the name must not
    /// be empty. Its three frozen brushes are the full color and tints at alpha 36 (about 14%) and
    /// 85 (about 33%).
    /// </summary>
    private static SupportedServiceChip CreateServiceChip(
        string name, string icon, byte r, byte g, byte b)
    {
        var baseColor = Color.FromRgb(r, g, b);
        return new SupportedServiceChip(
            name,
            icon,
            name.Substring(0, 1),
            CreateFrozenBrush(baseColor),
            CreateFrozenBrush(Color.FromArgb(36, r, g, b)),
            CreateFrozenBrush(Color.FromArgb(85, r, g, b)));
    }

    /// <summary>
    /// Freezing makes the brush immutable, which removes change tracking and lets it be shared
    /// across threads.
    /// </summary>
    private static SolidColorBrush CreateFrozenBrush(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    private void RefreshConnectivityItemNames()
    {
        foreach (var item in ConnectivityItems)
        {
            if (item.Key == "bypass")
            {
                item.Name = AppCopy.Home.ConnectivityBypass;
            }
        }
    }

    /// <summary>
    /// Every notification goes through the tray icon under the fixed title "Detour".
    /// </summary>
    private void Notify(string message, AppNotificationKind kind = AppNotificationKind.Info)
    {
        _trayIconService.ShowNotification("Detour", message, kind);
    }

    /// <summary>
    /// Calling it again does nothing. It detaches all four handlers and cancels a running quick
    /// fix, and sets _isDisposed last, which the status and bypass-property handlers check.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _statusNotifier.StatusChanged -= OnStatusChanged;
        _bypassViewModel.PropertyChanged -= OnBypassPropertyChanged;
        _localizationService.LanguageChanged -= OnLanguageChanged;
        _eventHistoryService.Changed -= OnEventHistoryChanged;
        _operationCts?.Cancel();
        _operationCts?.Dispose();
        _isDisposed = true;
    }
}
