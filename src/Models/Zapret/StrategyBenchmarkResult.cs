/*
 * Pairs a tested strategy with its score and whether winws started.
 */
namespace Detour.Models.Zapret;

public sealed record StrategyBenchmarkResult(
    BypassStrategy Strategy,
    ScoredConnectivityResult Score,
    bool WinwsStarted);
