/*
 * Records which strategy was applied; RecordedAtUtc has no default and stays DateTime.MinValue
 * unless it is set.
 */
namespace Detour.Models.App;

/// <summary>Запись о последней примененной стратегии.</summary>
public sealed class StrategyHistoryEntry
{
    public string StrategyId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public DateTime RecordedAtUtc { get; set; }
}
