using Detour.Models.App;

namespace Detour.Services.App;

/// <summary>
/// Samples are written to disk at most every 30 seconds, and once on dispose.
/// </summary>
public interface IStabilityHistoryService : IDisposable
{
    IReadOnlyList<StabilitySample> GetSamples();

    IReadOnlyList<StabilitySample> GetRecentSamples(int count);

    void Record(
        bool discordOk,
        bool youtubeOk,
        bool bypassActive,
        long? discordLatencyMs = null,
        long? youtubeLatencyMs = null);
}
