using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IZapretDiagnosticsService
{
    /// <summary>
    /// Each result is also pushed to progress as soon as it exists, in the order of the returned list.
    /// </summary>
    Task<IReadOnlyList<DiagnosticCheckResult>> RunChecksAsync(
        CancellationToken cancellationToken = default,
        IProgress<DiagnosticCheckResult>? progress = null);
}
