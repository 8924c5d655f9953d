using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public static class AutoPickStrategyOrder
{
    /// <summary>
    /// The favourite, then the last used, then recently working strategies (ids matched
    /// case-insensitively, each strategy once, unknown ids skipped), then the rest in catalog order,
    /// which is the recommended one.
    /// </summary>
    public static IReadOnlyList<BypassStrategy> Order(
        IReadOnlyList<BypassStrategy> strategies,
        string? favoriteId,
        string? lastId,
        IEnumerable<string> recentIds)
    {
        var preferred = new[] { favoriteId, lastId }
            .Concat(recentIds)
            .Select(id => strategies.FirstOrDefault(s => s.Id.Equals(id, StringComparison.OrdinalIgnoreCase)))
            .OfType<BypassStrategy>();
        return preferred.Concat(strategies).Distinct().ToList();
    }
}
