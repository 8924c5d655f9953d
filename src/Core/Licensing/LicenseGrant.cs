using Detour.Core.Localization;

namespace Detour.Core.Licensing;

/// <summary>
/// A licence duration: lifetime, or days, hours and minutes added to the current expiry.
/// </summary>
public sealed class LicenseGrant
{
    private const int MaxDays = 3650;

    private LicenseGrant(bool isLifetime, int days, int hours, int minutes)
    {
        IsLifetime = isLifetime;
        Days = days;
        Hours = hours;
        Minutes = minutes;
    }

    public static LicenseGrant Lifetime { get; } = new(true, 0, 0, 0);

    public static LicenseGrant FromComponents(int days, int hours, int minutes) => new(false, days, hours, minutes);

    public bool IsLifetime { get; }
    public int Days { get; }
    public int Hours { get; }
    public int Minutes { get; }

    /// <summary>Days, hours and minutes in minutes: 1 day 2 hours gives 1560.</summary>
    public int TotalMinutes => Days * 1440 + Hours * 60 + Minutes;

    /// <summary>
    /// Accepts lifetime or 1 minute to 3650 days, with no negative part. Throws
    /// InvalidOperationException, not FormatException, which callers read as a bad machine ID.
    /// </summary>
    public void Validate()
    {
        if (IsLifetime)
            return;

        var total = Days * 1440L + Hours * 60L + Minutes;
        if (Days < 0 || Hours < 0 || Minutes < 0 || total < 1 || total > MaxDays * 1440L)
        {
            throw new InvalidOperationException(Hours == 0 && Minutes == 0
                ? AppCopy.License.GenerateDaysRange
                : AppCopy.License.GenerateDurationRange);
        }
    }
}
