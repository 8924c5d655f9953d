/*
 * Progress and outcome text for the quick-fix flow, held as init-only strings defaulting to empty.
 * The blank line separates environment checks from strategy picking and connectivity steps.
 */
namespace Detour.Core.Localization;

public sealed class QuickFixStrings
{
    public string CheckingEnvironment { get; init; } = string.Empty;
    public string FixBlockingIssues { get; init; } = string.Empty;
    public string CurlRequired { get; init; } = string.Empty;

    public string PickingStrategy { get; init; } = string.Empty;
    /// <summary>
    /// Entries ending in Log are kept apart from similar user-facing entries, for example
    /// BypassActiveLog beside BypassAlreadyActive.
    /// </summary>
    public string BypassNotRunningLog { get; init; } = string.Empty;
    public string AutoPickFailed { get; init; } = string.Empty;
    public string StrategyPickedLog { get; init; } = string.Empty;
    public string BypassAlreadyActive { get; init; } = string.Empty;
    public string BypassActiveLog { get; init; } = string.Empty;
    public string CheckingConnectivity { get; init; } = string.Empty;
    public string CurrentStrategy { get; init; } = string.Empty;
    public string SuccessSummary { get; init; } = string.Empty;
    public string ConnectivityFailed { get; init; } = string.Empty;
}
