/*
 * Checks the licensing rules from outside: the range a grant of days, hours and minutes must fall
 * in, how a grant and the remaining time are written, and which machine ids parse back to a
 * fingerprint hash. Expected texts are built from the AppCopy strings rather than literals, so the
 * checks hold whatever those strings say.
 */
using Detour.Core.Licensing;
using Detour.Core.Localization;

namespace Detour.Tests.Licensing;

public sealed class LicenseRulesTests
{
    [Fact]
    public void GrantRangeIsOneMinuteTo3650DaysOrLifetime()
    {
        LicenseGrant.Lifetime.Validate();
        // FromComponents takes days, hours and minutes, so (0, 0, 1) is the one-minute lower bound
        // and (3650, 0, 0) the upper one, and neither may throw.
        LicenseGrant.FromComponents(0, 0, 1).Validate();
        LicenseGrant.FromComponents(3650, 0, 0).Validate();

        Assert.Equal(AppCopy.License.GenerateDaysRange,
            Assert.Throws<InvalidOperationException>(() => LicenseGrant.FromComponents(0, 0, 0).Validate()).Message);
        Assert.Equal(AppCopy.License.GenerateDaysRange,
            Assert.Throws<InvalidOperationException>(() => LicenseGrant.FromComponents(3651, 0, 0).Validate()).Message);
        // A negative part fails with the duration message, not the days one, even though 1 day 2
        // hours minus 3 minutes would be inside the range.
        Assert.Equal(AppCopy.License.GenerateDurationRange,
            Assert.Throws<InvalidOperationException>(() => LicenseGrant.FromComponents(1, 2, -3).Validate()).Message);
    }

    [Fact]
    public void DurationsAreWrittenFromTheirNonZeroParts()
    {
        var separator = AppCopy.License.DurationSeparator;
        // 24 hours carry into a day and the empty hours part is left out, so (0, 24, 5) becomes
        // the day text and the minute text joined by the separator.
        Assert.Equal(
            string.Format(AppCopy.License.DurationDays, 1) + separator + string.Format(AppCopy.License.DurationMinutes, 5),
            LicenseDurationFormatter.FormatGrant(LicenseGrant.FromComponents(0, 24, 5)));

        // The extra half minute keeps the expected 2 hours 30 minutes true after the few
        // milliseconds that pass before FormatRemaining reads the clock, since the minutes are
        // expected to round down.
        var expires = DateTime.UtcNow.AddHours(2).AddMinutes(30.5);
        var date = expires.ToLocalTime().ToString("dd.MM.yyyy HH:mm");
        Assert.Equal(string.Format(AppCopy.License.ActiveUntilHours, date, 2, 30), LicenseDurationFormatter.FormatRemaining(expires));
    }

    [Fact]
    public void MachineIdsParseOnlyInTheXxxxDashXxxxForm()
    {
        // Surrounding spaces are trimmed and lower-case hex is accepted; FormatHash writes it back
        // in upper case.
        Assert.True(MachineFingerprint.TryParseDisplayId(" 0a1b-2c3d ", out var hash));
        Assert.Equal("0A1B-2C3D", MachineFingerprint.FormatHash(hash));
        Assert.True(MachineFingerprint.TryParseDisplayId(MachineFingerprint.DisplayId, out var current));
        Assert.Equal(MachineFingerprint.CurrentHash, current);

        // Rejected in turn: null, empty, no dash, a non-hex digit, and a second group longer than
        // four.
        foreach (var bad in new[] { null, "", "0A1B2C3D", "0A1B-2C3G", "0A1B-2C3D4" })
            Assert.False(MachineFingerprint.TryParseDisplayId(bad, out _));
    }
}
