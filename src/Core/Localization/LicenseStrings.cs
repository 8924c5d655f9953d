/*
 * License text held as init-only strings defaulting to empty. Blank lines split it into three
 * groups: activation outcomes, status and duration display, and code-entry or server-side errors.
 */
namespace Detour.Core.Localization;

public sealed class LicenseStrings
{
    public string NotRequired { get; init; } = string.Empty;
    public string NotRequiredOnMachine { get; init; } = string.Empty;
    public string InvalidCode { get; init; } = string.Empty;
    public string CodeAlreadyUsed { get; init; } = string.Empty;
    public string LifetimeActivated { get; init; } = string.Empty;
    public string ActivatedForDays { get; init; } = string.Empty;
    public string ActivatedForPeriod { get; init; } = string.Empty;

    public string NotActivated { get; init; } = string.Empty;
    public string BoundToOtherMachine { get; init; } = string.Empty;
    public string LifetimeLicense { get; init; } = string.Empty;
    public string Expired { get; init; } = string.Empty;
    /// <summary>
    /// Days, hours and minutes each have their own ActiveUntil and Duration entry, plus a shared
    /// DurationSeparator, rather than one combined string.
    /// </summary>
    public string ActiveUntil { get; init; } = string.Empty;
    public string ActiveUntilHours { get; init; } = string.Empty;
    public string ActiveUntilMinutes { get; init; } = string.Empty;
    public string DurationDays { get; init; } = string.Empty;
    public string DurationHours { get; init; } = string.Empty;
    public string DurationMinutes { get; init; } = string.Empty;
    public string DurationSeparator { get; init; } = string.Empty;

    public string EnterCode { get; init; } = string.Empty;
    /// <summary>
    /// LegacyFormat, WrongMachine and InvalidOrCorrupted are distinct rejection messages, so each
    /// kind of bad code can be reported separately.
    /// </summary>
    public string InvalidOrCorrupted { get; init; } = string.Empty;
    public string LegacyFormat { get; init; } = string.Empty;
    public string WrongMachine { get; init; } = string.Empty;
    public string GenerateDaysRange { get; init; } = string.Empty;
    public string GenerateDurationRange { get; init; } = string.Empty;
    public string Revoked { get; init; } = string.Empty;
    public string ServerRequired { get; init; } = string.Empty;
    public string ServerRejected { get; init; } = string.Empty;
    public string TrialActive { get; init; } = string.Empty;
    public string TrialStartedNotification { get; init; } = string.Empty;
    public string ExpiringSoon { get; init; } = string.Empty;
}
