using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IProviderProfileService
{
    /// <summary>
    /// Built anew on each call, in the current language.
    /// </summary>
    IReadOnlyList<ProviderProfile> GetProfiles();

    ProviderProfile? GetById(string? id);

    /// <summary>
    /// The first of the profile's strategy ids found in the list, or null.
    /// </summary>
    BypassStrategy? ResolveBestStrategy(ProviderProfile profile, IReadOnlyList<BypassStrategy> strategies);
}
