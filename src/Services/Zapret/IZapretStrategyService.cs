/*
 * Returns the available bypass strategies as a read-only list and offers a cache invalidation
 * call.
 */
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IZapretStrategyService
{
    IReadOnlyList<BypassStrategy> GetStrategies();

    void InvalidateCache();
}
