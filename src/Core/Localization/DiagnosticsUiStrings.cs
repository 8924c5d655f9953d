/*
 * Eight init-only string properties for the diagnostics view's actions and empty state, each empty
 * until set during initialization.
 */
namespace Detour.Core.Localization;

public sealed class DiagnosticsUiStrings
{
    public string Title { get; init; } = string.Empty;
    public string Hint { get; init; } = string.Empty;
    public string Run { get; init; } = string.Empty;
    public string Cancel { get; init; } = string.Empty;
    public string Copy { get; init; } = string.Empty;
    public string Export { get; init; } = string.Empty;
    public string SupportBundle { get; init; } = string.Empty;
    public string EmptyHint { get; init; } = string.Empty;
}
