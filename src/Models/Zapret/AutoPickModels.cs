/*
 * Carries the options for one automatic strategy pick and the progress record the picker reports,
 * which holds a message, the current index, the total count and that step's benchmark, if any.
 */
namespace Detour.Models.Zapret;

/// <summary>
/// Параметры автоподбора стратегии.
/// </summary>
public sealed class AutoPickOptions
{
    public bool TestAllServices { get; init; }

    public IReadOnlyList<AutoPickServiceKind> Services { get; init; }
        = Array.Empty<AutoPickServiceKind>();

    public bool StopOnFirstMatch { get; init; } = true;

    public bool ApplyBestStrategy { get; init; } = true;

    /// <summary>
    /// Сокращённые паузы — для подбора по рекомендованному порядку.
    /// </summary>
    public bool FastMode { get; init; } = true;

    /// <summary>
    /// Default tests all services; the other properties keep their initializer values.
    /// </summary>
    public static AutoPickOptions Default { get; } = new()
    {
        TestAllServices = true,
        Services = Array.Empty<AutoPickServiceKind>()
    };
}

public sealed record AutoPickProgress(
    string Message,
    int CurrentIndex,
    int TotalCount,
    StrategyBenchmarkResult? LatestResult);
