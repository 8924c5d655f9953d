/*
 * Filters bypass strategies by tag: each tag other than "all" is a case-insensitive substring test
 * over the strategy's id and display name.
 */
using Detour.Models.Zapret;

namespace Detour.Core.Zapret;

public static class StrategyTagHelper
{
    public const string All = "all";
    public const string Discord = "discord";
    public const string Youtube = "youtube";
    public const string Gaming = "gaming";
    public const string Alt = "alt";
    public const string Mgts = "mgts";
    public const string General = "general";
    public const string Voice = "voice";

    /// <summary>
    /// Lists every tag constant, with All first.
    /// </summary>
    public static IReadOnlyList<string> AllTags { get; } =
    [
        All, Discord, Youtube, Gaming, Alt, Mgts, General, Voice
    ];

    public static bool MatchesTag(BypassStrategy strategy, string tag)
    {
        if (string.Equals(tag, All, StringComparison.OrdinalIgnoreCase))
            return true;

        // The space keeps a tag from matching across the id/name boundary, since no tag contains a
        // space.
        var key = strategy.Id + " " + strategy.DisplayName;
        // Unknown tags match everything, like All, while a null tag throws here; because these are
        // substring tests, an id such as "discord_alt" matches both discord and alt, and mgts also
        // accepts the Cyrillic literal.
        return tag.ToLowerInvariant() switch
        {
            Discord => key.Contains(Discord, StringComparison.OrdinalIgnoreCase),
            Youtube => key.Contains(Youtube, StringComparison.OrdinalIgnoreCase),
            Gaming => key.Contains(Gaming, StringComparison.OrdinalIgnoreCase),
            Alt => key.Contains(Alt, StringComparison.OrdinalIgnoreCase),
            Mgts => key.Contains("мгтс", StringComparison.OrdinalIgnoreCase) || key.Contains(Mgts, StringComparison.OrdinalIgnoreCase),
            General => key.Contains(General, StringComparison.OrdinalIgnoreCase),
            Voice => key.Contains(Voice, StringComparison.OrdinalIgnoreCase),
            _ => true
        };
    }
}
