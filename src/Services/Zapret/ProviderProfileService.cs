using Detour.Core.Localization;
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

/// <summary>
/// Fixed ISP presets; each lists the catalog strategies to try first for that provider.
/// </summary>
public sealed class ProviderProfileService : IProviderProfileService
{
    public IReadOnlyList<ProviderProfile> GetProfiles() =>
    [
        new("any", FeatureCopy.Providers.AnyName, FeatureCopy.Providers.AnyHint, ["general", "general-alt"]),
        new("mgts", FeatureCopy.Providers.MgtsName, FeatureCopy.Providers.MgtsHint, ["general-мгтс", "general-alt"]),
        new("mobile", FeatureCopy.Providers.MobileName, FeatureCopy.Providers.MobileHint, ["general-alt", "general"])
    ];

    public ProviderProfile? GetById(string? id) =>
        GetProfiles().FirstOrDefault(p => p.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

    public BypassStrategy? ResolveBestStrategy(ProviderProfile profile, IReadOnlyList<BypassStrategy> strategies) =>
        ProfileStrategyResolver.Resolve(profile.StrategyIds, strategies);
}

internal static class ProfileStrategyResolver
{
    public static BypassStrategy? Resolve(IEnumerable<string> strategyIds, IReadOnlyList<BypassStrategy> strategies) =>
        strategyIds
            .Select(id => strategies.FirstOrDefault(s => s.Id.Equals(id, StringComparison.OrdinalIgnoreCase)))
            .FirstOrDefault(s => s is not null);
}
