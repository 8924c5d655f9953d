using E = Detour.Core.Localization.FeatureCopy.Errors;

namespace Detour.Services.App;

public sealed class ErrorGuideService : IErrorGuideService
{
    /// <summary>
    /// Matches the words of the known error texts (start checks, trial limit, curl, auto-pick) in
    /// either language; the first cause in this order wins when a message holds several lines.
    /// </summary>
    public ErrorGuideItem? Resolve(string message)
    {
        bool Has(params string[] words) => words.Any(word => message.Contains(word, StringComparison.OrdinalIgnoreCase));

        if (Has("subscription", "подписк", "trial", "пробн"))
            return new(E.LicenseTitle, E.LicenseText, E.OpenLicense);
        if (Has("administrator", "администратор"))
            return new(E.AdminTitle, E.AdminText, null);
        if (Has("WinDivert", "BFE", "Base Filtering", "Компоненты"))
            return new(E.DriverTitle, E.DriverText, E.OpenDiagnostics);
        if (Has("Конфликт", "Фоновая служба", "conflict"))
            return new(E.ConflictTitle, E.ConflictText, null);
        if (Has("curl"))
            return new(E.CurlTitle, E.CurlText, null);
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
