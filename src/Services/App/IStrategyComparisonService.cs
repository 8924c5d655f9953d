using Detour.Models.App;
using Detour.Models.Zapret;

namespace Detour.Services.App;

public interface IStrategyComparisonService
{
    IReadOnlyList<StrategyComparisonEntry> GetEntries();

    void Record(StrategyBenchmarkResult result);

    void Clear();
}
