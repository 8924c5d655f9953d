/*
 * Runs the bypass screen. It loads strategies, provider and scenario profiles and strategy
 * comparison results from services into observable collections, and starts, stops, tests or
 * auto-picks a strategy through the runner and picker services. RefreshStatusCore reads status
 * from the status service and sets IsRunning. While the bypass runs, it also moves the selection
 * to the stored last strategy. Picking a different strategy while the bypass runs restarts it
 * through ApplyStrategyChangeWhileRunningAsync, unless _suppressStrategyRestart is set; code that
 * changes the selection itself sets that flag around the assignment. Lists fill only once
 * OnViewActivated is called, and any non-blank ErrorMessage also becomes an error tray
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Core.Zapret;
using Detour.Models.App;
using Detour.Models.Bypass;
using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.Services.Zapret;
using System.Windows.Threading;

namespace Detour.ViewModels.Bypass;

public sealed partial class BypassViewModel : ObservableObject, IDisposable
{
    private readonly IZapretStrategyService _strategyService;
    private readonly IZapretRunnerService _runnerService;
    private readonly IZapretStatusService _statusService;
    private readonly IWinwsProcessService _processService;
    private readonly IZapretStrategyPickerService _strategyPickerService;
    private readonly IAppSettingsService _appSettingsService;
    private readonly ICurlAvailabilityService _curlAvailability;
    private readonly IAppStatusNotifier _statusNotifier;
    private readonly IStrategyHistoryService _strategyHistoryService;
    private readonly IProviderProfileService _providerProfileService;
    private readonly IScenarioProfileService _scenarioProfileService;
    private readonly IZapretSettingsService _zapretSettingsService;
    private readonly IStrategyComparisonService _strategyComparisonService;
    private readonly ILocalizationService _localizationService;
    private readonly ITrayIconService _trayIconService;
    private readonly IEventHistoryService _eventHistoryService;

    /// <summary>
    /// Cancellation source for the auto-pick or test that is running now. It is created when one
    /// starts and is disposed and set to null in its finally block, so it is null while neither
    /// runs.
    /// </summary>
    private CancellationTokenSource? _operationCts;
    private bool _isDisposed;
    /// <summary>
    /// Set on the first OnViewActivated, so provider profiles, tags and curl status are loaded only
    /// on that first activation.
    /// </summary>
    private bool _isContentInitialized;
    /// <summary>
    /// Re-entrancy guard: a call to RefreshStatusCore made while another is still running returns
    /// at once and refreshes nothing.
    /// </summary>
    private bool _isRefreshingStatus;
    /// <summary>
    /// While true, OnSelectedStrategyChanged only updates the tag and quick-pick markers and never
    /// restarts the bypass. Every assignment made by code sets it in a try block and clears it in
    /// finally.
    /// </summary>
    private bool _suppressStrategyRestart;
    /// <summary>
    /// Marks a restart in ApplyStrategyChangeWhileRunningAsync. The pending strategy holds the
    /// latest selection made during that restart, and each new pick overwrites the earlier one, so
    /// only the last is applied afterwards.
    /// </summary>
    private bool _strategyRestartInProgress;
    /// <summary>
    /// Either 0 or 1, swapped with Interlocked. A burst of StatusChanged events queues only one
    /// dispatcher refresh until that refresh starts.
    /// </summary>
    private int _statusRefreshQueued;
    /// <summary>
    /// Id of the strategy taken to be running, compared case-insensitively to skip restarting to
    /// the same strategy. RefreshStatusCore sets it to null when the bypass is not running.
    /// </summary>
    private string? _runningStrategyId;
    private BypassStrategy? _pendingRunningStrategy;

    [ObservableProperty]
    private BypassStrategy? _selectedStrategy;

    [ObservableProperty]
    private string _strategySearchText = string.Empty;

    [ObservableProperty]
    private string _selectedStrategyTag = StrategyTagHelper.All;

    [ObservableProperty]
    private ProviderProfile? _selectedProvider;

    [ObservableProperty]
    private ScenarioProfile? _selectedScenario;

    [ObservableProperty]
    private string _statusText = string.Empty;

    [ObservableProperty]
    private bool _isRunning;

    [ObservableProperty]
    private string? _installedStrategy;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>
    /// While true, OnErrorMessageChanged sets the message without a tray toast. RefreshStatusCore
    /// uses this for the components-missing message, which it can repeat on every refresh.
    /// </summary>
    private bool _suppressErrorToast;

    [ObservableProperty]
    private string? _infoMessage;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string? _pickProgress;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CancelOperationCommand))]
    private bool _canCancelOperation;

    [ObservableProperty]
    private string _curlStatusText = string.Empty;

    [ObservableProperty]
    private bool _isCurlAvailable;

    public ObservableCollection<BypassStrategy> Strategies { get; } = new();

    public ObservableCollection<BypassStrategy> FilteredStrategies { get; } = new();

    public ObservableCollection<StrategyPickChip> QuickPickStrategies { get; } = new();

    public ObservableCollection<StrategyTagOption> StrategyTags { get; } = new();

    public ObservableCollection<ProviderProfile> ProviderProfiles { get; } = new();

    public ObservableCollection<ScenarioProfile> ScenarioProfiles { get; } = new();

    public ObservableCollection<StrategyComparisonEntry> ComparisonEntries { get; } = new();

    [ObservableProperty]
    private string _selectedSectionId = "strategies";

    public BypassViewModel(
        IZapretStrategyService strategyService,
        IZapretRunnerService runnerService,
        IZapretStatusService statusService,
        IWinwsProcessService processService,
        IZapretStrategyPickerService strategyPickerService,
        IAppSettingsService appSettingsService,
        ICurlAvailabilityService curlAvailability,
        IAppStatusNotifier statusNotifier,
        IStrategyHistoryService strategyHistoryService,
        IProviderProfileService providerProfileService,
        IScenarioProfileService scenarioProfileService,
        IZapretSettingsService zapretSettingsService,
        IStrategyComparisonService strategyComparisonService,
        ILocalizationService localizationService,
        ITrayIconService trayIconService,
        IEventHistoryService eventHistoryService)
    {
        _strategyService = strategyService;
        _runnerService = runnerService;
        _statusService = statusService;
        _processService = processService;
        _strategyPickerService = strategyPickerService;
        _appSettingsService = appSettingsService;
        _curlAvailability = curlAvailability;
        _statusNotifier = statusNotifier;
        _strategyHistoryService = strategyHistoryService;
        _providerProfileService = providerProfileService;
        _scenarioProfileService = scenarioProfileService;
        _zapretSettingsService = zapretSettingsService;
        _strategyComparisonService = strategyComparisonService;
        _localizationService = localizationService;
        _trayIconService = trayIconService;
        _eventHistoryService = eventHistoryService;
        // These three subscriptions are removed in Dispose. Each handler also checks _isDisposed,
        // or is removed on dispose before it can run.
        _processService.ProcessExited += OnProcessExited;
        _statusNotifier.StatusChanged += OnStatusChanged;
        _localizationService.LanguageChanged += OnLanguageChanged;
    }

    /// <summary>
    /// Strategies, scenarios and comparison entries reload on each activation. LoadStrategies runs
    /// before RefreshStatusCore, so the running-strategy sync searches the fresh list.
    /// </summary>
    public void OnViewActivated()
    {
        if (_isDisposed)
        {
            return;
        }

        if (!_isContentInitialized)
        {
            _isContentInitialized = true;
            LoadProviderProfiles();
            LoadScenarios();
            RebuildStrategyTags();
            LoadComparisonEntries();
            RefreshCurlStatus();
        }

        LoadStrategies();
        LoadScenarios();
        LoadComparisonEntries();
        RefreshStatusCore();
    }

    private void Notify(
        string message,
        AppNotificationKind kind = AppNotificationKind.Info)
    {
        // Every message from this view model goes to the tray under the same fixed title.
        _trayIconService.ShowNotification("Detour", message, kind);
    }

    /// <summary>
    /// Safe to call twice; the second call returns at once. Cancelling _operationCts makes a
    /// running pick or test end through its OperationCanceledException path.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _processService.ProcessExited -= OnProcessExited;
        _statusNotifier.StatusChanged -= OnStatusChanged;
        _localizationService.LanguageChanged -= OnLanguageChanged;
        _operationCts?.Cancel();
        _operationCts?.Dispose();
    }

    /// <summary>
    /// Restarts the running bypass with a new strategy and then handles the latest selection made
    /// meanwhile. Example: the user picks B while running A, then C and D during B's restart.
    /// Pending ends as D; after B finishes, D differs from the running id, so this method runs
    /// again for D. If the user had returned to B, pending would equal the running id and is simply
    /// dropped.
    /// </summary>
    private async Task ApplyStrategyChangeWhileRunningAsync(BypassStrategy strategy)
    {
        if (_strategyRestartInProgress)
        {
            _pendingRunningStrategy = strategy;
            return;
        }

        _strategyRestartInProgress = true;
        try
        {
            IsBusy = true;
            ErrorMessage = null;
            Notify(AppCopy.Bypass.Restarting);
            // Starting an already-running bypass is left to the runner service; this method only
            // reports the result.
            await _runnerService.StartBypassAsync(strategy);
            await Task.Delay(500);
            _runningStrategyId = strategy.Id;
            // If the bypass is running, RefreshStatusCore may replace _runningStrategyId with the
            // stored LastStrategyId and move the selection to it with restarts suppressed.
            RefreshStatusCore();
            // History records a success only when the start call did not throw, so failed restarts
            // never reach the quick-pick list.
            _strategyHistoryService.RecordSuccess(strategy.Id, strategy.DisplayName);
            var switched = string.Format(AppCopy.Bypass.StrategySwitched, strategy.DisplayName);
            _eventHistoryService.Add(AppCopy.Events.CategoryBypass, switched);
            Notify(switched, AppNotificationKind.Success);
        }
        catch (Exception ex)
        {
            // On failure the previous _runningStrategyId stays, and the refresh rebuilds it from
            // the real status.
            ErrorMessage = ex.Message;
            RefreshStatusCore();
        }
        finally
        {
            IsBusy = false;
            _strategyRestartInProgress = false;
            // Commands are re-checked before a queued restart begins, because IsBusy has just been
            // cleared.
            NotifyCommands();

            if (_pendingRunningStrategy is { } pending
                && !pending.Id.Equals(_runningStrategyId, StringComparison.OrdinalIgnoreCase))
            {
                _pendingRunningStrategy = null;
                await ApplyStrategyChangeWhileRunningAsync(pending);
            }
            else
            {
                _pendingRunningStrategy = null;
            }
        }
    }

    [RelayCommand]
    private void SelectSection(string sectionId)
    {
        // OnSelectedSectionIdChanged raises the three Is*Section flags, so exactly the matching
        // section flag turns true.
        SelectedSectionId = sectionId;
    }

    /// <summary>
    /// Enabled only while the bypass is stopped and not busy. Setting IsBusy runs NotifyCommands,
    /// which disables the other commands for the whole start.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStart))]
    private async Task StartAsync()
    {
        if (SelectedStrategy is null)
        {
            ErrorMessage = AppCopy.Bypass.SelectStrategy;
            return;
        }

        try
        {
            IsBusy = true;
            ErrorMessage = null;
            await _runnerService.StartBypassAsync(SelectedStrategy);
            await Task.Delay(500);
            // Recorded after the pause, so an immediate status refresh cannot treat the new
            // strategy as the running one before the start call has returned.
            _runningStrategyId = SelectedStrategy.Id;
            RefreshStatusCore();
            _strategyHistoryService.RecordSuccess(SelectedStrategy.Id, SelectedStrategy.DisplayName);
            _eventHistoryService.Add(AppCopy.Events.CategoryBypass, AppCopy.Bypass.Started);
            Notify(
                string.Format(AppCopy.Tray.BypassStarted, SelectedStrategy.DisplayName),
                AppNotificationKind.Success);
        }
        catch (PreflightException ex)
        {
            ErrorMessage = ex.Message;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanStop))]
    private async Task StopAsync()
    {
        try
        {
            IsBusy = true;
            ErrorMessage = null;
            // Unlike a start, a failed stop adds no event-history entry; only the error toast
            // shows.
            await _runnerService.StopBypassAsync();
            await Task.Delay(500);
            RefreshStatusCore();
            _eventHistoryService.Add(AppCopy.Events.CategoryBypass, AppCopy.Tray.BypassStopped);
            Notify(AppCopy.Tray.BypassStopped);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Runs the picker, logs its attempts, stores every scored result, then selects the winner.
    /// CanAutoPick requires the bypass to be stopped, and IsBusy is true during the run. So
    /// selecting the winner never triggers a restart in OnSelectedStrategyChanged.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAutoPick))]
    private async Task AutoPickStrategyAsync()
    {
        _operationCts = new CancellationTokenSource();
        CanCancelOperation = true;
        try
        {
            IsBusy = true;
            ErrorMessage = null;
            PickProgress = AppCopy.Bypass.AutoPickProgress;

            // Progress<string> posts each report to the synchronization context it captured when
            // it was built, so PickProgress updates run on the creating thread.
            var progress = new Progress<string>(message => PickProgress = message);
            var result = await _strategyPickerService.PickBestStrategyAsync(progress, _operationCts.Token);
            foreach (var line in result.AttemptLog)
            {
                _processService.AppendLog(line);
            }

            // Results are stored and the table reloaded even when no strategy won, so a failed run
            // still shows in the comparison tab.
            foreach (var entry in result.Results)
            {
                _strategyComparisonService.Record(entry);
            }

            LoadComparisonEntries();
            if (result.Strategy is null)
            {
                ErrorMessage = AppCopy.Bypass.AutoPickFailed;
                return;
            }

            LoadStrategies();
            // Strategies are reloaded first, so the winner is matched by exact id within the new
            // list. The picker's own object is the fallback when the id is missing.
            SelectedStrategy = Strategies.FirstOrDefault(s => s.Id == result.Strategy.Id) ?? result.Strategy;
            RefreshStatusCore();
            // With a score, the message gains a suffix such as "(HTTP OK: 3, Ping OK: 2)" taken
            // from the best score's counts.
            var message = result.BestScore is null
                ? string.Format(AppCopy.Bypass.PickedStrategy, result.Strategy.DisplayName)
                : $"{string.Format(AppCopy.Bypass.PickedStrategy, result.Strategy.DisplayName)} (HTTP OK: {result.BestScore.HttpOkCount}, Ping OK: {result.BestScore.PingOkCount})";
            Notify(message, AppNotificationKind.Success);
        }
        catch (OperationCanceledException)
        {
            // Cancelling is reported as an information toast, not an error.
            Notify(AppCopy.Bypass.AutoPickCancelled);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            _operationCts?.Dispose();
            _operationCts = null;
            CanCancelOperation = false;
            IsBusy = false;
            PickProgress = null;
            AutoPickStrategyCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void CancelOperation()
    {
        // CanCancelOperation carries NotifyCanExecuteChangedFor, so clearing it disables this
        // command at once.
        _operationCts?.Cancel();
        CanCancelOperation = false;
    }

    /// <summary>
    /// IsCurlAvailable comes from RefreshCurlStatus, so both test commands stay disabled until curl
    /// is detected.
    /// </summary>
    private bool CanAutoPick() => !IsRunning && !IsBusy && IsCurlAvailable;

    private bool CanTestStrategy() => !IsRunning && !IsBusy && IsCurlAvailable && SelectedStrategy is not null;

    /// <summary>
    /// Tests only the selected strategy and shares _operationCts and the cancel command with
    /// auto-pick. Both need IsBusy to be false, so only one of them runs at a time.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanTestStrategy))]
    private async Task TestStrategyAsync()
    {
        if (SelectedStrategy is null)
        {
            return;
        }

        _operationCts = new CancellationTokenSource();
        CanCancelOperation = true;
        try
        {
            IsBusy = true;
            ErrorMessage = null;
            PickProgress = AppCopy.Bypass.TestProgress;
            var progress = new Progress<string>(message => PickProgress = message);
            var result = await _strategyPickerService.TestStrategyAsync(SelectedStrategy, progress, _operationCts.Token);
            // A null result or a winws process that never started counts as failed, and nothing is
            // stored in the comparison table.
            if (result is null || !result.WinwsStarted)
            {
                ErrorMessage = AppCopy.Bypass.TestFailed;
                return;
            }

            _strategyComparisonService.Record(result);
            LoadComparisonEntries();
            Notify(
                string.Format(AppCopy.Bypass.TestCompleted, result.Score.HttpOkCount, result.Score.PingOkCount),
                AppNotificationKind.Success);
        }
        catch (OperationCanceledException)
        {
            Notify(AppCopy.Bypass.AutoPickCancelled);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            _operationCts?.Dispose();
            _operationCts = null;
            CanCancelOperation = false;
            IsBusy = false;
            PickProgress = null;
            TestStrategyCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand]
    private void ClearComparison()
    {
        // Clears the stored results in the service, then reloads to empty the table bound to
        // ComparisonEntries.
        _strategyComparisonService.Clear();
        LoadComparisonEntries();
    }

    /// <summary>
    /// NotifyCommands re-checks these whenever IsRunning or IsBusy changes.
    /// </summary>
    private bool CanStart() => !IsRunning && !IsBusy;
    private bool CanStop() => IsRunning && !IsBusy;

    private void NotifyCommands()
    {
        StartCommand.NotifyCanExecuteChanged();
        StopCommand.NotifyCanExecuteChanged();
        AutoPickStrategyCommand.NotifyCanExecuteChanged();
        TestStrategyCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Chooses the provider's best strategy from the loaded list and saves it as favorite and last
    /// strategy. The selection is not suppressed, so a bypass running a different strategy is
    /// restarted with the resolved one.
    /// </summary>
    [RelayCommand]
    private void ApplyProvider()
    {
        ErrorMessage = null;
        if (SelectedProvider is null)
        {
            return;
        }

        var strategy = _providerProfileService.ResolveBestStrategy(SelectedProvider, Strategies);
        if (strategy is null)
        {
            ErrorMessage = AppCopy.Bypass.ProviderNotFound;
            return;
        }

        SelectedStrategy = strategy;
        // OnSelectedProviderChanged already saved the provider id; this update also stores the
        // favorite and last strategy in the same call.
        _appSettingsService.Update(settings =>
        {
            settings.SelectedProviderId = SelectedProvider.Id;
            settings.FavoriteStrategyId = strategy.Id;
            settings.LastStrategyId = strategy.Id;
        });
        Notify(
            string.Format(AppCopy.Bypass.ProviderApplied, SelectedProvider.Name, strategy.DisplayName),
            AppNotificationKind.Success);
    }

    /// <summary>
    /// Resolves the scenario's strategy the same way as ApplyProvider. It also writes the
    /// scenario's game-filter and ipset modes, but only those that are set.
    /// </summary>
    [RelayCommand]
    private void ApplyScenario()
    {
        ErrorMessage = null;
        if (SelectedScenario is null)
        {
            return;
        }

        var strategy = _scenarioProfileService.ResolveBestStrategy(SelectedScenario, Strategies);
        if (strategy is null)
        {
            ErrorMessage = AppCopy.Bypass.ScenarioNotFound;
            return;
        }

        // These settings are written before SelectedStrategy changes, so any restart that the
        // selection triggers starts after them.
        if (SelectedScenario.GameFilterMode is { } gameFilter)
        {
            _zapretSettingsService.SetGameFilterMode(gameFilter);
        }

        if (SelectedScenario.IpsetMode is { } ipsetMode)
        {
            _zapretSettingsService.SetIpsetMode(ipsetMode);
        }

        SelectedStrategy = strategy;
        _appSettingsService.Update(settings =>
        {
            settings.SelectedScenarioId = SelectedScenario.Id;
            settings.FavoriteStrategyId = strategy.Id;
            settings.LastStrategyId = strategy.Id;
        });
        Notify(
            string.Format(AppCopy.Bypass.ScenarioApplied, SelectedScenario.Name, strategy.DisplayName),
            AppNotificationKind.Success);
    }

    /// <summary>
    /// Saves the favorite, then reloads strategies so the quick-pick row rebuilds with the favorite
    /// first. It selects the same id again with restarts suppressed; if that id is gone, the
    /// selection becomes null.
    /// </summary>
    [RelayCommand]
    private void SetFavorite()
    {
        if (SelectedStrategy is null)
        {
            ErrorMessage = AppCopy.Bypass.SelectStrategy;
            return;
        }

        _appSettingsService.Update(s => s.FavoriteStrategyId = SelectedStrategy.Id);
        var id = SelectedStrategy.Id;
        LoadStrategies();
        _suppressStrategyRestart = true;
        try
        {
            SelectedStrategy = Strategies.FirstOrDefault(s => s.Id == id);
        }
        finally
        {
            _suppressStrategyRestart = false;
        }
        Notify(AppCopy.Bypass.FavoriteSaved, AppNotificationKind.Success);
    }

    /// <summary>
    /// Null when no service strategy is installed. OnInstalledStrategyChanged and OnLanguageChanged
    /// raise it again, because it is computed.
    /// </summary>
    public string? InstalledStrategyCaption =>
        string.IsNullOrWhiteSpace(InstalledStrategy)
            ? null
            : string.Format(AppCopy.Bypass.ServiceFormat, InstalledStrategy);

    [RelayCommand]
    private void RefreshStatus()
    {
        RefreshStatusCore();
    }

    /// <summary>
    /// Pulls status into the bound properties. It treats the bypass as running when the status
    /// service reports it or when the managed winws process is alive.
    /// </summary>
    private void RefreshStatusCore()
    {
        if (_isRefreshingStatus)
        {
            return;
        }

        _isRefreshingStatus = true;
        try
        {
            var status = _statusService.GetStatus();
            IsRunning = status.IsBypassRunning || _processService.IsManagedProcessRunning;
            InstalledStrategy = status.InstalledStrategy;
            StatusText = status.StatusSummary;
            if (IsRunning)
            {
                var settings = _appSettingsService.Get();
                // Running id order: stored last strategy, then the current selection, then the
                // previous running id.
                _runningStrategyId = settings.LastStrategyId ?? SelectedStrategy?.Id ?? _runningStrategyId;
                SyncSelectedStrategyWithRunningBypass();
            }
            else
            {
                _runningStrategyId = null;
            }

            RefreshCurlStatus();
            // When components are present, the earlier components-missing text is not cleared
            // here; the next action that resets ErrorMessage clears it.
            if (!status.IsZapretFound)
            {
                _suppressErrorToast = true;
                try
                {
                    ErrorMessage = AppCopy.Bypass.ComponentsMissing;
                }
                finally
                {
                    _suppressErrorToast = false;
                }
            }
        }
        finally
        {
            _isRefreshingStatus = false;
        }
    }

    /// <summary>
    /// Aligns the dropdown with the strategy that is already running so a harmless UI refresh
    /// does not trigger an apply-strategy restart on the currently selected row.
    /// </summary>
    private void SyncSelectedStrategyWithRunningBypass()
    {
        if (!IsRunning)
        {
            return;
        }

        var settings = _appSettingsService.Get();
        // The last strategy wins over the favorite. A blank id or an id missing from Strategies
        // leaves the selection as it is.
        var strategyId = settings.LastStrategyId ?? settings.FavoriteStrategyId;
        if (string.IsNullOrWhiteSpace(strategyId))
        {
            return;
        }

        var match = Strategies.FirstOrDefault(s =>
            s.Id.Equals(strategyId, StringComparison.OrdinalIgnoreCase));
        if (match is null)
        {
            return;
        }

        _suppressStrategyRestart = true;
        try
        {
            SelectedStrategy = match;
        }
        finally
        {
            _suppressStrategyRestart = false;
        }
    }

    /// <summary>
    /// May run on any thread. The first event swaps the flag to 1 and queues a background
    /// dispatcher refresh; later events return until that callback resets the flag. The callback
    /// resets it before refreshing, so an event arriving during the refresh queues another one.
    /// </summary>
    private void OnStatusChanged(object? sender, EventArgs e)
    {
        if (_isDisposed)
        {
            return;
        }

        if (Interlocked.Exchange(ref _statusRefreshQueued, 1) != 0)
        {
            return;
        }

        System.Windows.Application.Current?.Dispatcher.BeginInvoke(
            () =>
            {
                Interlocked.Exchange(ref _statusRefreshQueued, 0);
                if (!_isDisposed)
                {
                    RefreshStatusCore();
                }
            },
            DispatcherPriority.Background);
    }

    private bool CanCancel() => CanCancelOperation;

    /// <summary>
    /// Checks curl again on every status refresh and re-evaluates both commands that need curl.
    /// </summary>
    private void RefreshCurlStatus()
    {
        _curlAvailability.Refresh();
        IsCurlAvailable = _curlAvailability.IsAvailable;
        CurlStatusText = _curlAvailability.StatusMessage;
        AutoPickStrategyCommand.NotifyCanExecuteChanged();
        TestStrategyCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Handles only unintended exits, marshalled to the UI dispatcher. The error shows the exit
    /// code. If auto-restart is enabled and a strategy is selected, it waits 1.5 s and starts the
    /// selected strategy again; a failure there becomes an auto-restart error.
    /// </summary>
    private void OnProcessExited(object? sender, WinwsProcessExitEventArgs e)
    {
        if (e.WasIntentional || _isDisposed)
        {
            return;
        }

        System.Windows.Application.Current?.Dispatcher.BeginInvoke(async () =>
        {
            try
            {
                RefreshStatusCore();
                ErrorMessage = string.Format(AppCopy.Bypass.CrashUnexpected, e.ExitCode);

                var settings = _appSettingsService.Get();
                if (!settings.AutoRestartOnCrash || SelectedStrategy is null)
                {
                    return;
                }

                Notify(AppCopy.Bypass.Restarting);
                await Task.Delay(1500);
                // The restart uses the current selection, which may differ from the strategy that
                // exited.
                await _runnerService.StartBypassAsync(SelectedStrategy);
                RefreshStatusCore();
                Notify(AppCopy.Bypass.Restarted, AppNotificationKind.Success);
            }
            catch (Exception ex)
            {
                ErrorMessage = string.Format(AppCopy.Bypass.AutoRestartFailed, ex.Message);
            }
        },
        DispatcherPriority.Background);
    }

    [RelayCommand]
    private void SelectStrategyTag(string tag)
    {
        SelectedStrategyTag = tag;
    }

    [RelayCommand]
    private void SelectQuickPickStrategy(StrategyPickChip chip)
    {
        // Sets the selection without suppression, so clicking a chip while the bypass runs
        // restarts it with that strategy.
        SelectedStrategy = chip.Strategy;
    }

    private void UpdateTagSelection()
    {
        foreach (var tag in StrategyTags)
        {
            // Tag ids match case-insensitively, so at most the tags equal to SelectedStrategyTag
            // are marked.
            tag.IsSelected = string.Equals(tag.Id, SelectedStrategyTag, StringComparison.OrdinalIgnoreCase);
        }
    }

    private void UpdateQuickPickSelection()
    {
        var selectedId = SelectedStrategy?.Id;
        foreach (var chip in QuickPickStrategies)
        {
            // No chip is marked when nothing is selected or the selected id is blank.
            chip.IsSelected = !string.IsNullOrWhiteSpace(selectedId)
                              && chip.Strategy.Id.Equals(selectedId, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Restores the stored scenario, or else the first profile. Setting SelectedScenario saves its
    /// id through OnSelectedScenarioChanged, so the first-profile fallback becomes the stored
    /// choice.
    /// </summary>
    [RelayCommand]
    private void LoadScenarios()
    {
        ScenarioProfiles.Clear();
        foreach (var profile in _scenarioProfileService.GetProfiles())
        {
            ScenarioProfiles.Add(profile);
        }

        var settings = _appSettingsService.Get();
        SelectedScenario = _scenarioProfileService.GetById(settings.SelectedScenarioId)
                           ?? ScenarioProfiles.FirstOrDefault();
    }

    /// <summary>
    /// Rebuilt in full from the service on each call; the service decides the order.
    /// </summary>
    private void LoadComparisonEntries()
    {
        ComparisonEntries.Clear();
        foreach (var entry in _strategyComparisonService.GetEntries())
        {
            ComparisonEntries.Add(entry);
        }
    }

    /// <summary>
    /// Rebuilds FilteredStrategies from Strategies. The trimmed search text must appear in the
    /// display name or the id, case-insensitively, and the strategy must also match the selected
    /// tag. Example: query " gen " becomes "gen" and keeps a strategy whose id contains "General".
    /// An empty or whitespace query skips the text test.
    /// </summary>
    private void ApplyStrategyFilter()
    {
        FilteredStrategies.Clear();
        var query = StrategySearchText?.Trim() ?? string.Empty;
        foreach (var strategy in Strategies)
        {
            if (!string.IsNullOrEmpty(query)
                && !strategy.DisplayName.Contains(query, StringComparison.OrdinalIgnoreCase)
                && !strategy.Id.Contains(query, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (!StrategyTagHelper.MatchesTag(strategy, SelectedStrategyTag))
            {
                continue;
            }

            FilteredStrategies.Add(strategy);
        }
    }

    /// <summary>
    /// Tag options are recreated with their localized labels, and the selected marker is then
    /// reapplied.
    /// </summary>
    private void RebuildStrategyTags()
    {
        StrategyTags.Clear();
        foreach (var tag in StrategyTagHelper.AllTags)
        {
            StrategyTags.Add(new StrategyTagOption(tag, AppCopy.Bypass.GetTagLabel(tag)));
        }

        UpdateTagSelection();
    }

    /// <summary>
    /// Builds at most four chips: the favorite first, then history entries from newest to oldest,
    /// skipping duplicates and ids not in Strategies. Example: favorite "general" and history b
    /// (newest), general, c, d, e give general, b, c, d. The loop stops when four ids are seen,
    /// before e.
    /// </summary>
    private void RebuildQuickPick()
    {
        QuickPickStrategies.Clear();
        var settings = _appSettingsService.Get();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (!string.IsNullOrWhiteSpace(settings.FavoriteStrategyId))
        {
            var favorite = Strategies.FirstOrDefault(s =>
                s.Id.Equals(settings.FavoriteStrategyId, StringComparison.OrdinalIgnoreCase));
            if (favorite is not null)
            {
                AddQuickPickStrategy(favorite, seen);
            }
        }

        foreach (var entry in settings.StrategyHistory.OrderByDescending(h => h.RecordedAtUtc))
        {
            if (seen.Count >= 4)
            {
                break;
            }

            if (seen.Contains(entry.StrategyId))
            {
                continue;
            }

            var strategy = Strategies.FirstOrDefault(s =>
                s.Id.Equals(entry.StrategyId, StringComparison.OrdinalIgnoreCase));
            if (strategy is null)
            {
                continue;
            }

            AddQuickPickStrategy(strategy, seen);
        }

        UpdateQuickPickSelection();
        // HasQuickPick is computed from the collection count, so it must be raised by hand after
        // the rebuild.
        OnPropertyChanged(nameof(HasQuickPick));
    }

    private void AddQuickPickStrategy(BypassStrategy strategy, HashSet<string> seen)
    {
        QuickPickStrategies.Add(new StrategyPickChip { Strategy = strategy });
        seen.Add(strategy.Id);
    }

    /// <summary>
    /// Raises every localized label so bindings read the new language, and rebuilds tags with
    /// translated names. Provider and scenario lists are reloaded so their entries come from the
    /// services again, and the stored selection is restored.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(ProviderLabel));
        OnPropertyChanged(nameof(ProviderHint));
        OnPropertyChanged(nameof(ApplyProviderLabel));
        OnPropertyChanged(nameof(ScenarioLabel));
        OnPropertyChanged(nameof(ScenarioHint));
        OnPropertyChanged(nameof(ApplyScenarioLabel));
        OnPropertyChanged(nameof(StrategySearchPlaceholder));
        OnPropertyChanged(nameof(QuickPickLabel));
        OnPropertyChanged(nameof(StrategyTagsLabel));
        RebuildStrategyTags();
        OnPropertyChanged(nameof(StrategyLabel));
        OnPropertyChanged(nameof(StartLabel));
        OnPropertyChanged(nameof(StopLabel));
        OnPropertyChanged(nameof(AutoPickLabel));
        OnPropertyChanged(nameof(TestStrategyLabel));
        OnPropertyChanged(nameof(CancelLabel));
        OnPropertyChanged(nameof(RefreshLabel));
        OnPropertyChanged(nameof(SetFavoriteLabel));
        OnPropertyChanged(nameof(ClearComparisonLabel));
        OnPropertyChanged(nameof(ComparisonColStrategy));
        OnPropertyChanged(nameof(ComparisonColHttp));
        OnPropertyChanged(nameof(ComparisonColPing));
        OnPropertyChanged(nameof(ComparisonColScore));
        OnPropertyChanged(nameof(ComparisonColWhen));
        OnPropertyChanged(nameof(ComparisonTitle));
        OnPropertyChanged(nameof(ComparisonHint));
        OnPropertyChanged(nameof(TabControlLabel));
        OnPropertyChanged(nameof(TabStrategiesLabel));
        OnPropertyChanged(nameof(TabComparisonLabel));
        OnPropertyChanged(nameof(InstalledStrategyCaption));
        LoadProviderProfiles();
        LoadScenarios();
    }

    /// <summary>
    /// Restores the stored provider, or else the first profile. The fallback is then saved through
    /// OnSelectedProviderChanged.
    /// </summary>
    [RelayCommand]
    private void LoadProviderProfiles()
    {
        ProviderProfiles.Clear();
        foreach (var profile in _providerProfileService.GetProfiles())
        {
            ProviderProfiles.Add(profile);
        }

        var settings = _appSettingsService.Get();
        SelectedProvider = _providerProfileService.GetById(settings.SelectedProviderId)
                           ?? ProviderProfiles.FirstOrDefault();
    }

    /// <summary>
    /// Reloads strategies and picks, in order: the previous id (exact, case-sensitive match), then
    /// "general" (case-insensitive), then the first entry, or null for an empty list. The
    /// assignment is suppressed, so a reload never restarts the bypass. The filter and quick picks
    /// are rebuilt from the new list.
    /// </summary>
    private void LoadStrategies()
    {
        var selectedId = SelectedStrategy?.Id;
        Strategies.Clear();
        foreach (var strategy in _strategyService.GetStrategies())
        {
            Strategies.Add(strategy);
        }

        _suppressStrategyRestart = true;
        try
        {
            SelectedStrategy = Strategies.FirstOrDefault(s => s.Id == selectedId)
                              ?? Strategies.FirstOrDefault(s => s.Id.Equals("general", StringComparison.OrdinalIgnoreCase))
                              ?? Strategies.FirstOrDefault();
        }
        finally
        {
            _suppressStrategyRestart = false;
        }

        ApplyStrategyFilter();
        RebuildQuickPick();
    }

    public string ProviderLabel => AppCopy.Bypass.ProviderLabel;
    public string ProviderHint => AppCopy.Bypass.ProviderHint;
    public string ApplyProviderLabel => AppCopy.Bypass.ApplyProvider;
    public string ScenarioLabel => AppCopy.Bypass.ScenarioLabel;
    public string ScenarioHint => AppCopy.Bypass.ScenarioHint;
    public string ApplyScenarioLabel => AppCopy.Bypass.ApplyScenario;
    public string StrategySearchPlaceholder => AppCopy.Bypass.StrategySearchPlaceholder;
    public string QuickPickLabel => AppCopy.Bypass.QuickPickLabel;
    public string StrategyTagsLabel => AppCopy.Bypass.StrategyTagsLabel;
    /// <summary>
    /// Raised only from RebuildQuickPick.
    /// </summary>
    public bool HasQuickPick => QuickPickStrategies.Count > 0;
    public string StrategyLabel => AppCopy.Bypass.StrategyLabel;
    public string StartLabel => AppCopy.Bypass.Start;
    public string StopLabel => AppCopy.Bypass.Stop;
    public string AutoPickLabel => AppCopy.Bypass.AutoPick;
    public string TestStrategyLabel => AppCopy.Bypass.TestStrategy;
    public string CancelLabel => AppCopy.Bypass.Cancel;
    public string RefreshLabel => AppCopy.Bypass.Refresh;
    public string SetFavoriteLabel => AppCopy.Bypass.SetFavorite;
    public string ClearComparisonLabel => AppCopy.Bypass.Clear;
    public string ComparisonColStrategy => AppCopy.Bypass.ComparisonColStrategy;
    public string ComparisonColHttp => AppCopy.Bypass.ComparisonColHttp;
    public string ComparisonColPing => AppCopy.Bypass.ComparisonColPing;
    public string ComparisonColScore => AppCopy.Bypass.ComparisonColScore;
    public string ComparisonColWhen => AppCopy.Bypass.ComparisonColWhen;
    public string ComparisonTitle => AppCopy.Bypass.ComparisonTitle;
    public string ComparisonHint => AppCopy.Bypass.ComparisonHint;
    public string TabControlLabel => AppCopy.Bypass.TabControl;
    public string TabStrategiesLabel => AppCopy.Bypass.TabStrategies;
    public string TabComparisonLabel => AppCopy.Bypass.TabComparison;
    /// <summary>
    /// Section ids are compared exactly; the default "strategies" makes IsStrategiesSection true at
    /// start.
    /// </summary>
    public bool IsControlSection => SelectedSectionId == "control";
    public bool IsStrategiesSection => SelectedSectionId == "strategies";
    public bool IsComparisonSection => SelectedSectionId == "comparison";

    partial void OnStrategySearchTextChanged(string value)
    {
        ApplyStrategyFilter();
    }

    partial void OnSelectedStrategyTagChanged(string value)
    {
        UpdateTagSelection();
        ApplyStrategyFilter();
    }

    /// <summary>
    /// Always clears the error and refreshes the markers. The bypass restarts only when the change
    /// is not suppressed, the value is non-null, the bypass runs, no operation is busy and the id
    /// differs from the running one. The restart task is not awaited; its failures are caught
    /// inside and shown through ErrorMessage.
    /// </summary>
    partial void OnSelectedStrategyChanged(BypassStrategy? value)
    {
        ErrorMessage = null;
        TestStrategyCommand.NotifyCanExecuteChanged();
        UpdateQuickPickSelection();
        UpdateTagSelection();
        if (_suppressStrategyRestart || value is null || !IsRunning || IsBusy)
        {
            return;
        }

        if (!string.IsNullOrEmpty(_runningStrategyId)
            && value.Id.Equals(_runningStrategyId, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        _ = ApplyStrategyChangeWhileRunningAsync(value);
    }

    /// <summary>
    /// A null selection changes nothing, so the stored provider id stays.
    /// </summary>
    partial void OnSelectedProviderChanged(ProviderProfile? value)
    {
        if (value is null)
        {
            return;
        }

        // Every non-null change is saved at once, including the ones made while loading profiles.
        _appSettingsService.Update(s => s.SelectedProviderId = value.Id);
    }

    partial void OnSelectedScenarioChanged(ScenarioProfile? value)
    {
        if (value is null)
        {
            return;
        }

        _appSettingsService.Update(s => s.SelectedScenarioId = value.Id);
    }

    partial void OnIsRunningChanged(bool value)
    {
        NotifyCommands();
    }

    partial void OnInstalledStrategyChanged(string? value)
    {
        OnPropertyChanged(nameof(InstalledStrategyCaption));
    }

    /// <summary>
    /// Each non-blank message becomes an error toast unless suppressed. Setting the same text again
    /// does not fire this handler, so a repeated identical error shows only once.
    /// </summary>
    partial void OnErrorMessageChanged(string? value)
    {
        if (string.IsNullOrWhiteSpace(value) || _suppressErrorToast)
        {
            return;
        }

        Notify(value, AppNotificationKind.Error);
    }

    /// <summary>
    /// Busy changes re-evaluate all four commands, so start, stop, test and auto-pick stay disabled
    /// while one operation runs.
    /// </summary>
    partial void OnIsBusyChanged(bool value)
    {
        NotifyCommands();
    }

    partial void OnSelectedSectionIdChanged(string value)
    {
        OnPropertyChanged(nameof(IsControlSection));
        OnPropertyChanged(nameof(IsStrategiesSection));
        OnPropertyChanged(nameof(IsComparisonSection));
    }
}
