using E = Detour.Core.Localization.FeatureCopy.Errors;

namespace Detour.Services.App;

public sealed class ErrorGuideService : IErrorGuideService
{
    /// <summary>
    /// Matches the words of the known error texts (start checks, trial limit, auto-pick) in either
    /// language; the first cause in this order wins when a message holds several lines. Only causes
    /// with a guide action get a tip: the subscription, the driver and services (diagnostics) and
    /// the strategy (smart setup).
    /// </summary>
    public ErrorGuideItem? Resolve(string message)
    {
        bool Has(params string[] words) => words.Any(word => message.Contains(word, StringComparison.OrdinalIgnoreCase));

        if (Has("subscription", "подписк", "trial", "пробн"))
            return new(E.LicenseTitle, E.LicenseText, E.OpenLicense);
        if (Has("WinDivert", "BFE", "Base Filtering", "Компоненты"))
            return GetCommonTips()[3];
        if (Has("strateg", "стратеги"))
            return GetCommonTips()[0];
        return null;
    }

    public IReadOnlyList<ErrorGuideItem> GetCommonTips() =>
    [
        new(E.StrategyTitle, E.StrategyText, E.RunQuickFix),
        new(E.Ipv6Title, E.Ipv6Text, E.DisableIpv6Action),
        new(E.DnsTitle, E.DnsText, E.SetDnsAction),
        new(E.DiagnosticsTitle, E.DiagnosticsText, E.OpenDiagnostics),
    ];
}
