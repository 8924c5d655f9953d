namespace Detour.Models.App;

/// <summary>One row in the Events-tab timeline.</summary>
public sealed record AppEventEntry(DateTime TimestampUtc, string Category, string Message)
{
    /// <summary>
    /// Converts the stored UTC time to local time and shows hours and minutes only, with no date.
    /// </summary>
    public string DisplayTime => TimestampUtc.ToLocalTime().ToString("HH:mm");
}
