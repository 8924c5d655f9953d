/*
 * Immutable records for license state and the outcome of an activation attempt, which carries the
 * resulting status.
 */
namespace Detour.Services.App;

public sealed record LicenseStatus(
    bool IsActive,
    DateTime? ExpiresAtUtc,
    int DaysRemaining,
    string DisplayText,
    bool IsTrial = false);

public sealed record LicenseActivationResult(
    bool Success,
    string Message,
    LicenseStatus Status);
