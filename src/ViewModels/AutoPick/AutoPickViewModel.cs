/*
 * Runs a search for a working strategy and shows each tested strategy as a grid row. The view
 * model turns the user's choices (all services or a chosen scope, stop on first match, apply best)
 * into options and passes them to the picker service. It fills Results as progress reports arrive
 * and again from the final result, keyed by strategy id so each strategy shows once. Start is
 * enabled only when no run is active, curl is reported available and the scope is valid. The token
 * source lives only for one run, and both Cancel and Dispose act on it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.Services.Zapret;
using Detour.ViewModels.SpeedTest;

namespace Detour.ViewModels.AutoPick;

/// <summary>
/// One grid row per tested strategy. The ping columns are preformatted text, and only IsBest
/// changes after creation, which the grid is told of.
/// </summary>
public sealed partial class AutoPickResultRow : ObservableObject
{
    public required string StrategyId { get; init; }

    public required string DisplayName { get; init; }

    public required string DiscordPing { get; init; }

    public required string YouTubePing { get; init; }

    public required string TelegramPing { get; init; }

    public required string TwitchPing { get; init; }

    public required string GitHubPing { get; init; }

    public int HttpOkCount { get; init; }

    public int TotalScore { get; init; }

    public bool WinwsStarted { get; init; }

    public bool MeetsRequirements { get; init; }

    [ObservableProperty]
    private bool _isBest;

    /// <summary>
    /// Copies the ids and scores, and formats each service's ping text from the score details.
    /// MeetsRequirements is judged against the given options and whether winws started, so the same
    /// benchmark can get a different verdict under different options.
    /// </summary>
    public static AutoPickResultRow FromBenchmark(StrategyBenchmarkResult benchmark, AutoPickOptions options)
    {
        return new AutoPickResultRow
        {
            StrategyId = benchmark.Strategy.Id,
            DisplayName = benchmark.Strategy.DisplayName,
            DiscordPing = AutoPickLatencyHelper.FormatServiceLatency(benchmark.Score.Details, AutoPickServiceKind.Discord),
            YouTubePing = AutoPickLatencyHelper.FormatServiceLatency(benchmark.Score.Details, AutoPickServiceKind.YouTube),
            TelegramPing = AutoPickLatencyHelper.FormatServiceLatency(benchmark.Score.Details, AutoPickServiceKind.Telegram),
            TwitchPing = AutoPickLatencyHelper.FormatServiceLatency(benchmark.Score.Details, AutoPickServiceKind.Twitch),
            GitHubPing = AutoPickLatencyHelper.FormatServiceLatency(benchmark.Score.Details, AutoPickServiceKind.GitHub),
            HttpOkCount = benchmark.Score.HttpOkCount,
            TotalScore = benchmark.Score.TotalScore,
            WinwsStarted = benchmark.WinwsStarted,
            MeetsRequirements = AutoPickTargetCatalog.MeetsRequirements(
                benchmark.Score,
                options,
                benchmark.WinwsStarted),
        };
    }
}

public sealed partial class AutoPickScopeOption : ObservableObject
{
    /// <summary>
    /// Sets the backing field rather than the property, so no change notification is raised while
    /// the option is being built.
    /// </summary>
    public AutoPickScopeOption(AutoPickServiceKind kind, string label, bool isSelected)
    {
        Kind = kind;
        Label = label;
        _isSelected = isSelected;
    }

    public AutoPickServiceKind Kind { get; }

    public string Label { get; }

    [ObservableProperty]
    private bool _isSelected;
}

public sealed partial class AutoPickViewModel : ObservableObject, IDisposable
{
    private readonly IZapretStrategyPickerService _strategyPickerService;
    private readonly ICurlAvailabilityService _curlAvailability;
    private readonly IStrategyComparisonService _strategyComparisonService;
    private readonly ILocalizationService _localizationService;
    private readonly ITrayIconService _trayIconService;
    private readonly ITrialUsageService _trialUsage;
    /// <summary>
    /// Non-null only from the start of a run until its finally block, so cancelling outside a run
    /// does nothing.
    /// </summary>
    private CancellationTokenSource? _operationCts;
    private bool _isDisposed;

    public AutoPickViewModel(
        IZapretStrategyPickerService strategyPickerService,
        ICurlAvailabilityService curlAvailability,
        IStrategyComparisonService strategyComparisonService,
        ILocalizationService localizationService,
        ITrayIconService trayIconService,
        ITrialUsageService trialUsage,
        SpeedTestViewModel speedTest)
    {
        _strategyPickerService = strategyPickerService;
        _curlAvailability = curlAvailability;
        _strategyComparisonService = strategyComparisonService;
        _localizationService = localizationService;
        _trayIconService = trayIconService;
        _trialUsage = trialUsage;
        SpeedTest = speedTest;

        // Detached in Dispose; until then the localization service keeps this view model
        // reachable.
        _localizationService.LanguageChanged += OnLanguageChanged;
        BuildScopeOptions();
        RefreshCurlStatus();
    }

    public ObservableCollection<AutoPickScopeOption> ScopeOptions { get; } = [];

    public ObservableCollection<AutoPickResultRow> Results { get; } = [];

    public SpeedTestViewModel SpeedTest { get; }

    [ObservableProperty]
    private bool _testAllServices = true;

    [ObservableProperty]
    private bool _stopOnFirstMatch = true;

    [ObservableProperty]
    private bool _applyBestStrategy = true;

    [ObservableProperty]
    private bool _isRunning;

    [ObservableProperty]
    private bool _canCancelOperation;

    [ObservableProperty]
    private string? _progressMessage;

    [ObservableProperty]
    private bool _isCurlAvailable = true;

    [ObservableProperty]
    private string _curlStatusText = string.Empty;

    [ObservableProperty]
    private AutoPickResultRow? _bestResult;

    public string Title => AppCopy.AutoPick.Title;

    public string Hint => AppCopy.AutoPick.Hint;

    public string TestAllLabel => AppCopy.AutoPick.TestAll;

    public string StopOnFirstMatchLabel => AppCopy.AutoPick.StopOnFirstMatch;

    public string ApplyBestLabel => AppCopy.AutoPick.ApplyBest;

    public string StartLabel => AppCopy.AutoPick.Start;

    public string CancelLabel => AppCopy.DiagnosticsUi.Cancel;

    public string ColStrategy => AppCopy.AutoPick.ColStrategy;

    public string ColDiscord => AppCopy.AutoPick.ColDiscord;

    public string ColYouTube => AppCopy.AutoPick.ColYouTube;

    public string ColTelegram => AppCopy.AutoPick.ColTelegram;

    public string ColTwitch => AppCopy.AutoPick.ColTwitch;

    public string ColGitHub => AppCopy.AutoPick.ColGitHub;

    public string ColScore => AppCopy.AutoPick.ColScore;

    public string ScopeTitle => AppCopy.AutoPick.ScopeTitle;

    public string ResultsTitle => AppCopy.AutoPick.ResultsTitle;

    public string ResultsHint => AppCopy.AutoPick.ResultsHint;

    public string ResultsEmptyHint => AppCopy.AutoPick.ResultsEmpty;

    /// <summary>
    /// Computed from Results, so code that changes Results must raise this change itself, as
    /// StartAsync and UpsertResult do.
    /// </summary>
    public bool HasResults => Results.Count > 0;

    /// <summary>
    /// Depends on two properties, so both of their change hooks raise it.
    /// </summary>
    public bool CanEditScopes => !TestAllServices && !IsRunning;

    /// <summary>
    /// Re-checks curl each time the view is shown, which enables Start if curl has become available
    /// since.
    /// </summary>
    public void OnViewActivated()
    {
        RefreshCurlStatus();
    }

    [RelayCommand(CanExecute = nameof(CanStart))]
    private async Task StartAsync()
    {
        // The trial check comes before any state changes, so a refused run leaves the previous
        // results and flags untouched. A null message falls back to the generic limit text.
        if (!_trialUsage.TryBeginAutoPick(out var limitMessage))
        {
            Notify(limitMessage ?? FeatureCopy.Trial.AutoPickLimit, AppNotificationKind.Warning);
            return;
        }

        _operationCts = new CancellationTokenSource();
        CanCancelOperation = true;
        IsRunning = true;
        BestResult = null;
        // Clears the grid and raises HasResults so the empty hint shows until the first report.
        Results.Clear();
        OnPropertyChanged(nameof(HasResults));

        var options = BuildOptions();
        // Each report updates the message, and reports that carry a benchmark are recorded and
        // upserted. The closure captures this run's options, so rows are judged by the settings
        // the run started with.
        var progress = new Progress<AutoPickProgress>(item =>
        {
            ProgressMessage = item.Message;
            if (item.LatestResult is null)
            {
                return;
            }

            _strategyComparisonService.Record(item.LatestResult);
            UpsertResult(AutoPickResultRow.FromBenchmark(item.LatestResult, options));
        });

        try
        {
            var result = await _strategyPickerService.PickBestStrategyAsync(options, progress, _operationCts.Token);
            // Final results replace any rows already added by progress. Each replaced row moves to
            // the end, so the final list order wins. Example: rows A,B and final A,B give B,A
            // after A, then A,B after B. The new rows all start with IsBest false.
            foreach (var item in result.Results)
            {
                UpsertResult(AutoPickResultRow.FromBenchmark(item, options));
            }

            // With no strategy found, the rows stay visible and only an error is shown. The
            // finally block still resets the running state.
            if (result.Strategy is null)
            {
                Notify(AppCopy.AutoPick.Failed, AppNotificationKind.Error);
                return;
            }

            // The id match ignores case, as in UpsertResult. If no row matches, nothing is marked
            // but success is still reported.
            var bestRow = Results.FirstOrDefault(row => row.StrategyId.Equals(result.Strategy.Id, StringComparison.OrdinalIgnoreCase));
            if (bestRow is not null)
            {
                // All flags are cleared first so only one row ends up marked as best.
                foreach (var item in Results)
                {
                    item.IsBest = false;
                }

                bestRow.IsBest = true;
                BestResult = bestRow;
            }

            Notify(string.Format(AppCopy.AutoPick.Success, result.Strategy.DisplayName), AppNotificationKind.Success);
        }
        catch (OperationCanceledException)
        {
            // Cancellation counts as an info notice. Any other exception shows only its message,
            // as an error.
            Notify(AppCopy.AutoPick.Cancelled, AppNotificationKind.Info);
        }
        catch (Exception exc)
        {
            Notify(exc.Message, AppNotificationKind.Error);
        }
        finally
        {
            // Nulling the source after disposal keeps a later Cancel from touching a disposed
            // token source. Start is re-queried here because the running state has just changed
            // back.
            _operationCts?.Dispose();
            _operationCts = null;
            IsRunning = false;
            CanCancelOperation = false;
            ProgressMessage = null;
            StartCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand]
    private void CancelOperation()
    {
        // Does nothing while no run goes on.
        _operationCts?.Cancel();
    }

    private bool CanStart()
    {
        return !IsRunning && IsCurlAvailable && HasValidScope();
    }

    /// <summary>
    /// With all services chosen, the individual selections do not matter. Otherwise at least one
    /// service must be ticked.
    /// </summary>
    private bool HasValidScope()
    {
        if (TestAllServices)
        {
            return true;
        }

        return ScopeOptions.Any(option => option.IsSelected);
    }

    /// <summary>
    /// Services lists the ticked kinds even when TestAllServices is on, though switching that on
    /// clears them. FastMode is fixed to true for every run.
    /// </summary>
    private AutoPickOptions BuildOptions()
    {
        return new AutoPickOptions
        {
            TestAllServices = TestAllServices,
            Services = ScopeOptions
                .Where(option => option.IsSelected)
                .Select(option => option.Kind)
                .ToArray(),
            StopOnFirstMatch = StopOnFirstMatch,
            ApplyBestStrategy = ApplyBestStrategy,
            FastMode = true,
        };
    }

    /// <summary>
    /// Switching all services on unticks every option. Switching it off leaves none ticked, so
    /// Start stays disabled until one is picked.
    /// </summary>
    partial void OnTestAllServicesChanged(bool value)
    {
        OnPropertyChanged(nameof(CanEditScopes));
        if (value)
        {
            foreach (var option in ScopeOptions)
            {
                option.IsSelected = false;
            }
        }

        StartCommand.NotifyCanExecuteChanged();
    }

    partial void OnIsRunningChanged(bool value)
    {
        OnPropertyChanged(nameof(CanEditScopes));
    }

    /// <summary>
    /// Matches ids ignoring case. A replaced row is removed and re-added, so it moves to the end
    /// rather than staying in place.
    /// </summary>
    private void UpsertResult(AutoPickResultRow row)
    {
        var existing = Results.FirstOrDefault(item => item.StrategyId.Equals(row.StrategyId, StringComparison.OrdinalIgnoreCase));
        if (existing is not null)
        {
            Results.Remove(existing);
        }

        Results.Add(row);
        OnPropertyChanged(nameof(HasResults));
    }

    /// <summary>
    /// Refreshes before reading, so the flag and the status text describe the same check. Start is
    /// then re-queried with the new flag.
    /// </summary>
    private void RefreshCurlStatus()
    {
        _curlAvailability.Refresh();
        IsCurlAvailable = _curlAvailability.IsAvailable;
        CurlStatusText = _curlAvailability.StatusMessage;
        StartCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Clearing first makes this a full rebuild, used both at construction and after a language
    /// change. The seven services keep this fixed order.
    /// </summary>
    private void BuildScopeOptions()
    {
        ScopeOptions.Clear();
        AddScopeOption(AutoPickServiceKind.Discord, AppCopy.AutoPick.ScopeDiscord);
        AddScopeOption(AutoPickServiceKind.YouTube, AppCopy.AutoPick.ScopeYouTube);
        AddScopeOption(AutoPickServiceKind.Telegram, AppCopy.AutoPick.ScopeTelegram);
        AddScopeOption(AutoPickServiceKind.Twitch, AppCopy.AutoPick.ScopeTwitch);
        AddScopeOption(AutoPickServiceKind.GitHub, AppCopy.AutoPick.ScopeGitHub);
        AddScopeOption(AutoPickServiceKind.Instagram, AppCopy.AutoPick.ScopeInstagram);
        AddScopeOption(AutoPickServiceKind.WhatsApp, AppCopy.AutoPick.ScopeWhatsApp);
    }

    /// <summary>
    /// Each option is watched so that ticking or unticking it re-evaluates HasValidScope through
    /// Start's CanExecute.
    /// </summary>
    private void AddScopeOption(AutoPickServiceKind kind, string label)
    {
        var option = new AutoPickScopeOption(kind, label, false);
        option.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(AutoPickScopeOption.IsSelected))
            {
                StartCommand.NotifyCanExecuteChanged();
            }
        };
        ScopeOptions.Add(option);
    }

    /// <summary>
    /// Every localized label is re-raised so bindings read the new language's text.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Hint));
        OnPropertyChanged(nameof(TestAllLabel));
        OnPropertyChanged(nameof(StopOnFirstMatchLabel));
        OnPropertyChanged(nameof(ApplyBestLabel));
        OnPropertyChanged(nameof(StartLabel));
        OnPropertyChanged(nameof(CancelLabel));
        OnPropertyChanged(nameof(ColStrategy));
        OnPropertyChanged(nameof(ColDiscord));
        OnPropertyChanged(nameof(ColYouTube));
        OnPropertyChanged(nameof(ColTelegram));
        OnPropertyChanged(nameof(ColTwitch));
        OnPropertyChanged(nameof(ColGitHub));
        OnPropertyChanged(nameof(ColScore));
        OnPropertyChanged(nameof(ScopeTitle));
        OnPropertyChanged(nameof(ResultsTitle));
        OnPropertyChanged(nameof(ResultsHint));
        OnPropertyChanged(nameof(ResultsEmptyHint));
        // Rebuilding picks up the new labels. The new options start unselected, so any chosen
        // scopes are reset, and Start is re-queried for that.
        BuildScopeOptions();
        StartCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// All messages go through the tray notification with a fixed title. Info is the default kind.
    /// </summary>
    private void Notify(string message, AppNotificationKind kind = AppNotificationKind.Info)
    {
        _trayIconService.ShowNotification("Detour", message, kind);
    }

    /// <summary>
    /// The flag makes repeated calls harmless. An active run is cancelled, so its awaited call ends
    /// through the cancellation path.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _localizationService.LanguageChanged -= OnLanguageChanged;
        _operationCts?.Cancel();
        _operationCts?.Dispose();
    }
}
