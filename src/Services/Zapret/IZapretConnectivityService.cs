using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IZapretConnectivityService
{
    IReadOnlyList<string> GetQuickCheckNames();

    Task<ConnectivitySummary> RunTestsAsync(CancellationToken cancellationToken = default);

    Task<ScoredConnectivityResult> RunScoredStandardTestsAsync(CancellationToken cancellationToken = default);

    Task<ScoredConnectivityResult> RunScoredTestsAsync(
        IReadOnlyList<ConnectivityTarget> targets,
        bool fastMode = false,
        CancellationToken cancellationToken = default);

    Task<QuickConnectivityResult> RunQuickCheckAsync(CancellationToken cancellationToken = default);

    Task<QuickConnectivityResult> RunHealthCheckAsync(CancellationToken cancellationToken = default);
}
