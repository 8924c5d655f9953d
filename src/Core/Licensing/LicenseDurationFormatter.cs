using System.Globalization;
using Detour.Core.Localization;

namespace Detour.Core.Licensing;

/// <summary>
/// Licence durations as user text: "2 d 3 h" for a grant, "Active until …" for what is left.
/// </summary>
public static class LicenseDurationFormatter
{
    /// <summary>Zero parts are left out: 30 days gives "30 d", 90 minutes "1 h 30 min".</summary>
    public static string FormatGrant(LicenseGrant grant)
    {
        var total = grant.TotalMinutes;
        var parts = new List<string>();
        if (total / 1440 > 0)
            parts.Add(string.Format(AppCopy.License.DurationDays, total / 1440));
        if (total % 1440 / 60 > 0)
            parts.Add(string.Format(AppCopy.License.DurationHours, total % 1440 / 60));
        if (total % 60 > 0)
            parts.Add(string.Format(AppCopy.License.DurationMinutes, total % 60));
        return string.Join(AppCopy.License.DurationSeparator, parts);
    }

    /// <summary>
    /// Days (rounded up) from one day left, hours and minutes under a day, minutes under an hour.
    /// </summary>
    public static string FormatRemaining(DateTime expiresAtUtc)
    {
        var left = expiresAtUtc - DateTime.UtcNow;
        var date = expiresAtUtc.ToLocalTime().ToString("dd.MM.yyyy HH:mm", CultureInfo.CurrentCulture);
        if (left >= TimeSpan.FromDays(1))
            return string.Format(AppCopy.License.ActiveUntil, date, (int)Math.Ceiling(left.TotalDays));
        if (left >= TimeSpan.FromHours(1))
            return string.Format(AppCopy.License.ActiveUntilHours, date, (int)left.TotalHours, left.Minutes);
        return string.Format(AppCopy.License.ActiveUntilMinutes, date, Math.Max(1, (int)Math.Ceiling(left.TotalMinutes)));
    }
}
