/*
 * Carries the chosen strategy, its best score, benchmark results and attempt log.
 */
using System.Collections.Generic;

namespace Detour.Models.Zapret;

public sealed record StrategyPickResult(
    BypassStrategy Strategy,
    ScoredConnectivityResult BestScore,
    IReadOnlyList<StrategyBenchmarkResult> Results,
    IReadOnlyList<string> AttemptLog);
