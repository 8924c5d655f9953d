using Detour.Models.App;
using Detour.Models.Zapret;

namespace Detour.Services.App;

public interface IStrategyHistoryService
{
    IReadOnlyList<StrategyHistoryEntry> GetRecent();

    void RecordSuccess(string strategyId, string displayName);

    BypassStrategy? GetNextAlternate(string currentStrategyId, IReadOnlyList<BypassStrategy> strategies);
}
