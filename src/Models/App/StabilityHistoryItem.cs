/*
 * Holds one stability history row with its display strings, tooltip and chart bar height already
 * prepared for binding.
 */
namespace Detour.Models.App;

/// <summary>Элемент списка истории стабильности сети.</summary>
public sealed class StabilityHistoryItem
{
    public required DateTime TimestampLocal { get; init; }
    public required string DisplayDate { get; init; }
    public required string DisplayTime { get; init; }
    public required string DisplayTimeShort { get; init; }
    public required string StatusLabel { get; init; }
    public int Score { get; init; }
    public int QualityScore { get; init; }
    public int? DiscordLatencyMs { get; init; }
    public int? YouTubeLatencyMs { get; init; }
    public int? AverageLatencyMs { get; init; }
    /// <summary>
    /// PingText stays a dash unless it is set at creation, because every property here is
    /// init-only.
    /// </summary>
    public string PingText { get; init; } = "—";
    public double ChartBarHeight { get; init; }
    public string DetailToolTip { get; init; } = string.Empty;
}
