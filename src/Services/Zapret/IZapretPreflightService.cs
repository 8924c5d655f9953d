using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IZapretPreflightService
{
    IReadOnlyList<PreflightCheckResult> RunChecks();

    /// <summary>
    /// Throws PreflightException when any blocking check fails.
    /// </summary>
    void EnsureCanStart();
}
