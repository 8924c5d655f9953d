/*
 * Finds a working bypass strategy by starting each candidate in turn, waiting for its process and
 * letting it warm up. It then scores connectivity against the chosen targets. Both entry points
 * throw before touching the bypass if the background service is installed or curl is unavailable.
 * The winws state captured at the start is restored only when no strategy qualifies. Otherwise the
 * winner is saved to settings and history and started, or the bypass is stopped if applying is
 * off. TestStrategyAsync runs the same start, wait and warmup cycle for one strategy against the
 * standard targets, and stops the bypass afterwards, also on failure.
 */
using Detour.Models.App;
using Detour.Models.Zapret;
using Detour.Services.App;

namespace Detour.Services.Zapret;

/// <summary>
/// Автоподбор стратегии.
/// Fast-режим уже отсортированных стратегий использует короткие таймауты.
/// </summary>
public sealed class ZapretStrategyPickerService : IZapretStrategyPickerService
{
    /// <summary>
    /// Fast mode waits at most 2.5 s for the process and warms up for 350 ms; standard mode uses 8
    /// s and 2 s.
    /// </summary>
    private static readonly TimeSpan FastProcessWait = TimeSpan.FromSeconds(2.5);
    private static readonly TimeSpan StandardProcessWait = TimeSpan.FromSeconds(8);
    private static readonly TimeSpan FastWarmup = TimeSpan.FromMilliseconds(350);
    private static readonly TimeSpan StandardWarmup = TimeSpan.FromSeconds(2);

    private readonly IZapretStrategyService _strategyService;
    private readonly IZapretRunnerService _runnerService;
    private readonly IZapretConnectivityService _connectivityService;
    private readonly IWinwsProcessService _processService;
    private readonly IZapretStatusService _statusService;
    private readonly IAppSettingsService _appSettingsService;
    private readonly ICurlAvailabilityService _curlAvailability;
    private readonly IStrategyHistoryService _historyService;

    public ZapretStrategyPickerService(
        IZapretStrategyService strategyService,
        IZapretRunnerService runnerService,
        IZapretConnectivityService connectivityService,
        IWinwsProcessService processService,
        IZapretStatusService statusService,
        IAppSettingsService appSettingsService,
        ICurlAvailabilityService curlAvailability,
        IStrategyHistoryService historyService)
    {
        _strategyService = strategyService;
        _runnerService = runnerService;
        _connectivityService = connectivityService;
        _processService = processService;
        _statusService = statusService;
        _appSettingsService = appSettingsService;
        _curlAvailability = curlAvailability;
        _historyService = historyService;
    }

    public Task<StrategyPickResult> PickBestStrategyAsync(
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Wraps a plain string progress into the detailed one by forwarding only each message,
        // then runs with the default options.
        IProgress<AutoPickProgress>? detailed = progress is null
            ? null
            : new Progress<AutoPickProgress>(p => progress.Report(p.Message));

        return PickBestStrategyAsync(AutoPickOptions.Default, detailed, cancellationToken);
    }

    public async Task<StrategyPickResult> PickBestStrategyAsync(
        AutoPickOptions options,
        IProgress<AutoPickProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var log = new List<string>();
        var benchmarks = new List<StrategyBenchmarkResult>();
        // Captured before any stop or start, so the prior bypass state can be put back when no
        // strategy qualifies.
        var snapshot = WinwsSnapshotHelper.Capture(_processService, _appSettingsService, _strategyService);
        var targets = AutoPickTargetCatalog.ResolveTargets(options);
        var processWait = options.FastMode ? FastProcessWait : StandardProcessWait;
        var warmup = options.FastMode ? FastWarmup : StandardWarmup;

        // Throws before any bypass is stopped or started.
        if (_statusService.GetStatus().IsServiceInstalled)
        {
            throw new InvalidOperationException(
                "Фоновая служба установлена. Удалите её в настройках перед автоподбором.");
        }

        // Availability is refreshed before it is read. When curl is missing, its status message
        // becomes the exception text.
        _curlAvailability.Refresh();
        if (!_curlAvailability.IsAvailable)
            throw new InvalidOperationException(_curlAvailability.StatusMessage);

        // Candidates are ordered from the favorite, the last used id and recent history. With
        // StopOnFirstMatch, the earliest qualifying strategy in this order wins.
        var strategies = OrderStrategies(_strategyService.GetStrategies());
        // An empty catalog returns before the bypass is touched, with that single message as the
        // log.
        if (strategies.Count == 0)
        {
            return new StrategyPickResult(
                null,
                null,
                benchmarks,
                new[] { "Стратегии не найдены." });
        }

        log.Add($"Тестируется стратегий: {strategies.Count}");
        log.Add(options.TestAllServices
            ? "Режим: все сервисы"
            : "Режим: " + string.Join(", ", options.Services));

        progress?.Report(new AutoPickProgress($"Тестируется {strategies.Count} стратегий...", 0, strategies.Count, null));

        StrategyBenchmarkResult? best = null;
        var index = 0;

        foreach (var strategy in strategies)
        {
            cancellationToken.ThrowIfCancellationRequested();
            index++;
            var message = $"[{index}/{strategies.Count}] {strategy.DisplayName}";
            progress?.Report(new AutoPickProgress(message, index, strategies.Count, null));
            log.Add($"[{index}/{strategies.Count}] {strategy.Id}");

            try
            {
                // Stopping first clears any bypass left by the user or by a previous iteration,
                // including one that timed out below, so each strategy is measured alone.
                await _runnerService.StopBypassAsync(cancellationToken);

                // The start time is taken before launch, so time spent waiting for the process
                // counts toward the warmup.
                var startedAt = DateTime.UtcNow;
                await _runnerService.StartBypassAsync(strategy, cancellationToken);
                // A process that doesn't appear in time is recorded as a failed start with an
                // all-zero score. The loop moves on without stopping it; the next iteration's stop
                // does that.
                if (!await _processService.WaitForProcessAsync(processWait, cancellationToken))
                {
                    log.Add("  Обход не запустился вовремя.");
                    benchmarks.Add(new StrategyBenchmarkResult(
                        strategy,
                        new ScoredConnectivityResult(0, 0, 0, 0, 0, Array.Empty<ConnectivityTestResult>()),
                        false));
                    progress?.Report(new AutoPickProgress(message, index, strategies.Count, benchmarks[^1]));
                    continue;
                }

                // Example in fast mode: if the process appears 200 ms after start, the remaining
                // 150 ms of the 350 ms warmup is awaited. At 400 ms there is no delay.
                var elapsed = DateTime.UtcNow - startedAt;
                if (elapsed < warmup)
                    await Task.Delay(warmup - elapsed, cancellationToken);

                // Fast mode is passed to the connectivity tests as well as shortening the waits.
                var score = await _connectivityService.RunScoredTestsAsync(targets, options.FastMode, cancellationToken);
                var benchmark = new StrategyBenchmarkResult(strategy, score, true);
                benchmarks.Add(benchmark);

                log.Add($"  HTTP OK: {score.HttpOkCount}, Ping OK: {score.PingOkCount}");
                progress?.Report(new AutoPickProgress(message, index, strategies.Count, benchmark));

                // True says winws started, which holds on this path.
                if (AutoPickTargetCatalog.MeetsRequirements(score, options, true))
                {
                    // Keeps the higher total score, with ties broken by ping score; an equal
                    // result doesn't replace an earlier one.
                    if (best is null || IsBetter(benchmark, best))
                        best = benchmark;

                    // Breaking here leaves the winning bypass running and skips the stop below.
                    if (options.StopOnFirstMatch)
                    {
                        log.Add($"  Найдена рабочая стратегия: {strategy.Id}");
                        break;
                    }
                }

                // Reached for a strategy that failed the requirements, or that met them without
                // StopOnFirstMatch.
                await _runnerService.StopBypassAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                // Any exception for one strategy, including cancellation, is logged and recorded
                // as a failed start. A cancelled token then throws before the next strategy.
                log.Add($"  Ошибка: {ex.Message}");
                var fail = new StrategyBenchmarkResult(
                    strategy,
                    new ScoredConnectivityResult(0, 0, 0, 0, 0, Array.Empty<ConnectivityTestResult>()),
                    false);
                benchmarks.Add(fail);
                progress?.Report(new AutoPickProgress(message, index, strategies.Count, fail));
                await _runnerService.StopBypassAsync(cancellationToken);
            }
        }

        // Without StopOnFirstMatch, or when nothing matched, the best is recomputed over all
        // recorded results. With StopOnFirstMatch and a match, the loop's winner stands.
        if (!options.StopOnFirstMatch || best is null)
            best = SelectBest(benchmarks, options) ?? best;
        if (best is null)
        {
            // Stops whatever the last iteration left running before restoring the captured state.
            await _runnerService.StopBypassAsync(cancellationToken);
            await WinwsSnapshotHelper.RestoreAsync(snapshot, _runnerService, _appSettingsService);
            log.Add("Рабочая стратегия не найдена.");
            progress?.Report(new AutoPickProgress("Рабочая стратегия не найдена.", index, strategies.Count, null));
            return new StrategyPickResult(null, null, benchmarks, log);
        }

        if (options.ApplyBestStrategy)
        {
            _appSettingsService.Update(settings =>
            {
                // The winner becomes both last and favorite, so the strategy list marks it as
                // recommended and the next ordering receives it.
                settings.LastStrategyId = best.Strategy.Id;
                settings.FavoriteStrategyId = best.Strategy.Id;
            });
            _historyService.RecordSuccess(best.Strategy.Id, best.Strategy.DisplayName);
            // Started whether or not the loop left it running.
            await _runnerService.StartBypassAsync(best.Strategy, cancellationToken);
        }
        else
        {
            // Without applying, the bypass is stopped and the captured state is not restored.
            await _runnerService.StopBypassAsync(cancellationToken);
        }

        log.Add($"Лучшая стратегия: {best.Strategy.Id} (HTTP OK: {best.Score.HttpOkCount}, Ping OK: {best.Score.PingOkCount})");
        progress?.Report(new AutoPickProgress($"Лучшая: {best.Strategy.DisplayName}", index, strategies.Count, best));
        return new StrategyPickResult(best.Strategy, best.Score, benchmarks, log);
    }

    public async Task<StrategyBenchmarkResult> TestStrategyAsync(
        BypassStrategy strategy,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (_statusService.GetStatus().IsServiceInstalled)
        {
            throw new InvalidOperationException(
                "Фоновая служба установлена. Удалите её в настройках перед тестом.");
        }

        _curlAvailability.Refresh();
        if (!_curlAvailability.IsAvailable)
            throw new InvalidOperationException(_curlAvailability.StatusMessage);

        progress?.Report(strategy.DisplayName);

        try
        {
            await _runnerService.StopBypassAsync(cancellationToken);

            var startedAt = DateTime.UtcNow;
            await _runnerService.StartBypassAsync(strategy, cancellationToken);
            // This always uses the standard 8 s wait. A process that never appears yields a
            // zero-score failed result rather than an exception.
            if (!await _processService.WaitForProcessAsync(
                    StandardProcessWait,
                    cancellationToken))
            {
                await _runnerService.StopBypassAsync(cancellationToken);
                return new StrategyBenchmarkResult(
                    strategy,
                    new ScoredConnectivityResult(0, 0, 0, 0, 0, Array.Empty<ConnectivityTestResult>()),
                    false);
            }

            var elapsed = DateTime.UtcNow - startedAt;
            // The standard warmup: this test uses the standard targets, not the auto-pick
            // options.
            if (elapsed < StandardWarmup)
                await Task.Delay(StandardWarmup - elapsed, cancellationToken);

            progress?.Report("Проверка доступности...");
            var score = await _connectivityService.RunScoredStandardTestsAsync(cancellationToken);
            await _runnerService.StopBypassAsync(cancellationToken);
            return new StrategyBenchmarkResult(strategy, score, true);
        }
        catch (Exception)
        {
            // Stops the bypass before rethrowing, so a failed or cancelled test doesn't keep the
            // strategy started.
            await _runnerService.StopBypassAsync(cancellationToken);
            throw;
        }
    }

    private static bool IsBetter(StrategyBenchmarkResult candidate, StrategyBenchmarkResult current)
    {
        // Example: totals 9 and 8 prefer 9 whatever the ping; totals 8 and 8 with ping 3 and 2
        // prefer ping 3; full ties return false.
        if (candidate.Score.TotalScore != current.Score.TotalScore)
            return candidate.Score.TotalScore > current.Score.TotalScore;

        return candidate.Score.PingScore > current.Score.PingScore;
    }

    private static StrategyBenchmarkResult? SelectBest(
        IReadOnlyList<StrategyBenchmarkResult> benchmarks,
        AutoPickOptions options)
    {
        // Skips failed starts, then keeps the best qualifying result by IsBetter. On a full tie
        // the earliest in test order wins, and null means none qualified.
        StrategyBenchmarkResult? best = null;
        foreach (var benchmark in benchmarks.Where(b => b.WinwsStarted))
        {
            if (!AutoPickTargetCatalog.MeetsRequirements(
                benchmark.Score,
                options,
                benchmark.WinwsStarted))
            {
                continue;
            }

            if (best is null || IsBetter(benchmark, best))
                best = benchmark;
        }

        return best;
    }

    private IReadOnlyList<BypassStrategy> OrderStrategies(IReadOnlyList<BypassStrategy> strategies)
    {
        var settings = _appSettingsService.Get();
        // Hands the favorite id, the last used id and the ids of recent history entries to the
        // shared ordering helper.
        return AutoPickStrategyOrder.Order(
            strategies,
            settings.FavoriteStrategyId,
            settings.LastStrategyId,
            _historyService.GetRecent().Select(e => e.StrategyId));
    }
}
