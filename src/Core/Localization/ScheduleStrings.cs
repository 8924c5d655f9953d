/*
 * Two init-only strings, Started and Stopped, each empty until set.
 */
namespace Detour.Core.Localization;

public sealed class ScheduleStrings
{
    public string Started { get; init; } = string.Empty;
    public string Stopped { get; init; } = string.Empty;
}
