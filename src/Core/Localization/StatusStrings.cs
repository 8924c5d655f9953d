/*
 * Seven init-only status labels for the bypass and its components, each empty until set.
 * BypassStopped and BypassStoppedShort are separate long and short forms.
 */
namespace Detour.Core.Localization;

public sealed class StatusStrings
{
    public string Idle { get; init; } = string.Empty;
    public string BypassActive { get; init; } = string.Empty;
    public string ComponentsMissing { get; init; } = string.Empty;
    public string ServiceRunning { get; init; } = string.Empty;
    public string BypassStopped { get; init; } = string.Empty;
    public string BypassRunning { get; init; } = string.Empty;
    public string BypassStoppedShort { get; init; } = string.Empty;
}
