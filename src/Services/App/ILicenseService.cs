namespace Detour.Services.App;

public interface ILicenseService
{
    event EventHandler<LicenseStatus>? StatusChanged;

    string MachineId { get; }

    LicenseStatus GetStatus();

    bool IsActive();

    /// <summary>
    /// Grants the one-day trial once per machine; false when the machine is not eligible.
    /// </summary>
    bool TryActivateTrialIfEligible();

    Task<LicenseStatus> RefreshStatusAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// With a licence server configured, only the server decides.
    /// </summary>
    Task<LicenseActivationResult> ActivateAsync(
        string code,
        string? referralCode = null,
        CancellationToken cancellationToken = default);

    bool TryConsumeTrialAutoPick(int maxRuns, out int usedRuns);

    int GetTrialBypassSecondsUsedToday();

    void AddTrialBypassSeconds(int seconds);
}
