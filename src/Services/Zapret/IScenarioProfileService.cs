using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IScenarioProfileService
{
    /// <summary>
    /// Built anew on each call, in the current language.
    /// </summary>
    IReadOnlyList<ScenarioProfile> GetProfiles();

    ScenarioProfile? GetById(string? id);

    /// <summary>
    /// The first of the scenario's strategy ids found in the list, or null.
    /// </summary>
    BypassStrategy? ResolveBestStrategy(ScenarioProfile profile, IReadOnlyList<BypassStrategy> strategies);
}
