using Detour.Core.Localization;
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

/// <summary>
/// The four usage presets. Only Games sets filter modes: the game ports over UDP and every
/// address in the IP set.
/// </summary>
public sealed class ScenarioProfileService : IScenarioProfileService
{
    public IReadOnlyList<ScenarioProfile> GetProfiles()
    {
        var s = LocalizationServiceHolder.Strings.Scenarios;
        return
        [
            new("universal", s.UniversalName, s.UniversalHint, ["general", "general-alt", "discord-voice"]),
            new("gaming", s.GamingName, s.GamingHint, ["gaming", "general-alt"],
                GameFilterMode.UdpOnly, IpsetFilterMode.Any),
            new("discord", s.DiscordName, s.DiscordHint, ["discord-voice", "general"]),
            new("minimal", s.MinimalName, s.MinimalHint, ["general", "general-alt"])
        ];
    }

    public ScenarioProfile? GetById(string? id) =>
        GetProfiles().FirstOrDefault(p => p.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

    public BypassStrategy? ResolveBestStrategy(ScenarioProfile profile, IReadOnlyList<BypassStrategy> strategies) =>
        ProfileStrategyResolver.Resolve(profile.StrategyIds, strategies);
}
