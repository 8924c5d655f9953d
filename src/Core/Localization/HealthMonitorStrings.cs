/*
 * Four init-only strings for health-monitor messages, each empty until initialized.
 */
namespace Detour.Core.Localization;

public sealed class HealthMonitorStrings
{
    public string MonitoringTitle { get; init; } = string.Empty;
    public string ConnectivityLost { get; init; } = string.Empty;
    public string SwitchedStrategy { get; init; } = string.Empty;
    public string RestartedStrategy { get; init; } = string.Empty;
}
