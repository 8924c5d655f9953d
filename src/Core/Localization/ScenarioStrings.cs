/*
 * Name and Hint pairs for four scenarios (Universal, Gaming, Discord and Minimal), each an
 * init-only string defaulting to empty.
 */
namespace Detour.Core.Localization;

public sealed class ScenarioStrings
{
    public string UniversalName { get; init; } = string.Empty;
    public string UniversalHint { get; init; } = string.Empty;
    public string GamingName { get; init; } = string.Empty;
    public string GamingHint { get; init; } = string.Empty;
    public string DiscordName { get; init; } = string.Empty;
    public string DiscordHint { get; init; } = string.Empty;
    public string MinimalName { get; init; } = string.Empty;
    public string MinimalHint { get; init; } = string.Empty;
}
