/*
 * Declares strategy selection: one overload picks a best strategy with plain text progress,
 * another takes options and reports structured progress, and a third tests one given strategy.
 */
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IZapretStrategyPickerService
{
    Task<StrategyPickResult> PickBestStrategyAsync(IProgress<string>? progress = null, CancellationToken cancellationToken = default);

    Task<StrategyPickResult> PickBestStrategyAsync(AutoPickOptions options, IProgress<AutoPickProgress>? progress = null, CancellationToken cancellationToken = default);

    Task<StrategyBenchmarkResult> TestStrategyAsync(BypassStrategy strategy, IProgress<string>? progress = null, CancellationToken cancellationToken = default);
}
