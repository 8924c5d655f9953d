/*
 * Records for connectivity checks: a target to probe, each probe's outcome with optional status
 * and timing, and a pass-versus-total summary.
 */
namespace Detour.Models.Zapret;

public sealed record ConnectivityTarget(string Name, string Url, bool PingOnly = false);

public sealed record ConnectivityTestResult(
    string Name,
    bool IsSuccess,
    string Message,
    int? StatusCode = null,
    long? ResponseMs = null);

public sealed record ConnectivitySummary(
    bool IsSuccessful,
    int PassedCount,
    int TotalCount,
    IReadOnlyList<ConnectivityTestResult> Results);
