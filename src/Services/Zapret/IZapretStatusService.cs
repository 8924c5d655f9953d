/*
 * Declares one call that returns the current runtime status.
 */
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IZapretStatusService
{
    ZapretRuntimeStatus GetStatus();
}
