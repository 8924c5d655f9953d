/*
 * Window chrome and startup message text, held as init-only strings defaulting to empty. The five
 * AlreadyRunning entries supply the text, title, status, detail and button for a single message.
 */
namespace Detour.Core.Localization;

public sealed class ShellStrings
{
    public string MiniModeTooltip { get; init; } = string.Empty;
    public string Minimize { get; init; } = string.Empty;
    public string MinimizeToTray { get; init; } = string.Empty;
    public string VersionFormat { get; init; } = string.Empty;
    public string AdminRequired { get; init; } = string.Empty;
    public string FatalError { get; init; } = string.Empty;
    public string AlreadyRunning { get; init; } = string.Empty;
    public string AlreadyRunningTitle { get; init; } = string.Empty;
    public string AlreadyRunningStatus { get; init; } = string.Empty;
    public string AlreadyRunningDetail { get; init; } = string.Empty;
    public string AlreadyRunningOk { get; init; } = string.Empty;
}
