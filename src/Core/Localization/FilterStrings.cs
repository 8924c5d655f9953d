/*
 * Groups option labels for four unrelated pickers, covering game filter mode, ipset mode, theme
 * and language, as init-only strings that default to empty.
 */
namespace Detour.Core.Localization;

public sealed class FilterStrings
{
    /// <summary>
    /// The four Game entries cover disabled, both protocols, TCP only and UDP only.
    /// </summary>
    public string GameDisabled { get; init; } = string.Empty;
    public string GameTcpUdp { get; init; } = string.Empty;
    public string GameTcpOnly { get; init; } = string.Empty;
    public string GameUdpOnly { get; init; } = string.Empty;
    public string IpsetNone { get; init; } = string.Empty;
    public string IpsetLoaded { get; init; } = string.Empty;
    public string IpsetAny { get; init; } = string.Empty;
    public string ThemeDark { get; init; } = string.Empty;
    public string ThemeLight { get; init; } = string.Empty;
    public string ThemeSystem { get; init; } = string.Empty;
    public string LanguageRussian { get; init; } = string.Empty;
    public string LanguageEnglish { get; init; } = string.Empty;
}
