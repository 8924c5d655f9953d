/*
 * Holds one strategy comparison result: HTTP success and error counts, ping successes, a total
 * score and whether winws started.
 */
namespace Detour.Models.App;

/// <summary>Результат быстрого сравнения стратегии.</summary>
public sealed class StrategyComparisonEntry
{
    public string StrategyId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to the UTC time at which the entry is created, unless it is assigned.
    /// </summary>
    public DateTime TestedAtUtc { get; set; } = DateTime.UtcNow;

    public int HttpOkCount { get; set; }

    public int HttpErrorCount { get; set; }

    public int PingOkCount { get; set; }

    public int TotalScore { get; set; }

    public bool WinwsStarted { get; set; }
}
