/*
 * Six init-only category labels for events, one per Category-named property, each defaulting to an
 * empty string.
 */
namespace Detour.Core.Localization;

public sealed class EventsStrings
{
    public string CategoryBypass { get; init; } = string.Empty;
    public string CategoryTelegram { get; init; } = string.Empty;
    public string CategorySchedule { get; init; } = string.Empty;
    public string CategoryMonitor { get; init; } = string.Empty;
    public string CategoryLicense { get; init; } = string.Empty;
    public string CategoryUpdate { get; init; } = string.Empty;
}
