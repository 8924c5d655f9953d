/*
 * Five init-only string properties for the changelog window's text, each defaulting to an empty
 * string.
 */
namespace Detour.Core.Localization;

public sealed class ChangelogStrings
{
    public string WindowTitle { get; init; } = string.Empty;
    public string Header { get; init; } = string.Empty;
    public string Close { get; init; } = string.Empty;
    public string HistoryTitle { get; init; } = string.Empty;
    public string VersionLabel { get; init; } = string.Empty;
}
