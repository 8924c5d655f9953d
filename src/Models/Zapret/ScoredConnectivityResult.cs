/*
 * Tallies HTTP and ping outcomes of one connectivity run with per-test details.
 */
using System.Collections.Generic;

namespace Detour.Models.Zapret;

public sealed record ScoredConnectivityResult(
    int HttpOkCount,
    int HttpErrorCount,
    int HttpUnsupportedCount,
    int PingOkCount,
    int PingFailCount,
    IReadOnlyList<ConnectivityTestResult> Details)
{
    /// <summary>
    /// Only successful HTTP checks score; errors and unsupported checks add nothing.
    /// </summary>
    public int TotalScore => HttpOkCount;

    public int PingScore => PingOkCount;
}
