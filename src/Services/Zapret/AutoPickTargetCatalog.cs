using Detour.Core.Localization;
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

/// <summary>
/// Which standard targets an auto-pick probes, and when a strategy counts as working: each required
/// service reached through at least one of its targets.
/// </summary>
public static class AutoPickTargetCatalog
{
    /// <summary>
    /// Catalog order is kept, so the first target is the first service's main site, an HTTP target
    /// that fast mode probes alone before the rest.
    /// </summary>
    public static IReadOnlyList<ConnectivityTarget> ResolveTargets(AutoPickOptions options)
    {
        return ZapretConnectivityCatalog.StandardTargets
            .Where(target => options.TestAllServices || (ServiceOf(target.Name) is { } kind && options.Services.Contains(kind)))
            .ToList();
    }

    /// <summary>
    /// With all services in scope, Discord and YouTube are required (the pair smart setup confirms)
    /// and the rest only add to the score; a chosen scope requires every chosen service.
    /// </summary>
    public static bool MeetsRequirements(ScoredConnectivityResult score, AutoPickOptions options, bool winwsStarted)
    {
        if (!winwsStarted)
            return false;

        IReadOnlyList<AutoPickServiceKind> required = options.TestAllServices
            ? [AutoPickServiceKind.Discord, AutoPickServiceKind.YouTube]
            : options.Services;
        return required.All(kind => score.Details.Any(detail => detail.IsSuccess && ServiceOf(detail.Name) == kind));
    }

    internal static AutoPickServiceKind? ServiceOf(string targetName) =>
        Enum.GetValues<AutoPickServiceKind>()
            .Cast<AutoPickServiceKind?>()
            .FirstOrDefault(kind => targetName.StartsWith(kind.ToString()!, StringComparison.OrdinalIgnoreCase));
}

public static class AutoPickLatencyHelper
{
    /// <summary>
    /// The mean response time of the service's successful checks, e.g. "120 ms"; "—" when none
    /// succeeded.
    /// </summary>
    public static string FormatServiceLatency(IReadOnlyList<ConnectivityTestResult> details, AutoPickServiceKind service)
    {
        var times = details
            .Where(detail => detail.IsSuccess && detail.ResponseMs is not null && AutoPickTargetCatalog.ServiceOf(detail.Name) == service)
            .Select(detail => detail.ResponseMs!.Value)
            .ToList();
        return times.Count == 0 ? "—" : string.Format(FeatureCopy.Home.PingMs, (long)times.Average());
    }
}
