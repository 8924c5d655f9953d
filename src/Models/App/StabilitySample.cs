/*
 * Stores one stability point in UTC with a score and nullable Discord and YouTube latencies.
 */
namespace Detour.Models.App;

/// <summary>Точка истории стабильности сети.</summary>
public sealed class StabilitySample
{
    public DateTime TimestampUtc { get; set; }
    public int Score { get; set; }
    public int? DiscordLatencyMs { get; set; }
    public int? YouTubeLatencyMs { get; set; }
}
