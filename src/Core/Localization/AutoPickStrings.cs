/*
 * Holds the auto-pick screen's text as init-only string properties, so values are fixed once the
 * object is initialized. Every property starts as an empty string, so an entry that is never set
 * reads as "" rather than null.
 */
namespace Detour.Core.Localization;

public sealed class AutoPickStrings
{
    public string Title { get; init; } = string.Empty;
    public string Hint { get; init; } = string.Empty;
    public string ScopeTitle { get; init; } = string.Empty;
    public string TestAll { get; init; } = string.Empty;
    public string StopOnFirstMatch { get; init; } = string.Empty;
    public string ApplyBest { get; init; } = string.Empty;
    public string Start { get; init; } = string.Empty;

    // --- Results table header ---
    public string ResultsTitle { get; init; } = string.Empty;
    public string ResultsHint { get; init; } = string.Empty;
    public string ColStrategy { get; init; } = string.Empty;
    public string ColDiscord { get; init; } = string.Empty;
    public string ColYouTube { get; init; } = string.Empty;
    public string ColTelegram { get; init; } = string.Empty;
    public string ColTwitch { get; init; } = string.Empty;
    public string ColGitHub { get; init; } = string.Empty;
    public string ColScore { get; init; } = string.Empty;
    /// <summary>
    /// The Scope entries cover the same five sites as the Col entries plus Instagram and WhatsApp,
    /// which have no results column property here.
    /// </summary>
    public string ScopeDiscord { get; init; } = string.Empty;
    public string ScopeYouTube { get; init; } = string.Empty;
    public string ScopeTelegram { get; init; } = string.Empty;
    public string ScopeTwitch { get; init; } = string.Empty;
    public string ScopeGitHub { get; init; } = string.Empty;
    public string ScopeInstagram { get; init; } = string.Empty;
    public string ScopeWhatsApp { get; init; } = string.Empty;
    public string Success { get; init; } = string.Empty;
    public string Failed { get; init; } = string.Empty;
    public string Cancelled { get; init; } = string.Empty;
    public string ResultsEmpty { get; init; } = string.Empty;
}
