namespace Detour.Services.App;

/// <summary>
/// The licence server: redeeming codes, this machine's licence status and admin code generation.
/// Callers block on these tasks, so nothing here resumes on the caller's context.
/// </summary>
public interface IRemoteLicenseService
{
    bool IsConfigured { get; }

    /// <summary>The last status the server sent, or null before the first answer.</summary>
    RemoteLicenseSnapshot? GetCached();

    /// <summary>Fetches the status now, blocking; a failure keeps the last snapshot.</summary>
    void ForceRefresh();

    void RefreshIfStale();

    Task RefreshOnStartupAsync(CancellationToken cancellationToken = default);

    /// <summary>Null when the server could not be reached; a refusal has Success false.</summary>
    Task<RemoteLicenseActivateResponse?> TryActivateAsync(
        string code,
        string? referralCode = null,
        CancellationToken cancellationToken = default);

    Task<RemoteGenerateCodeResponse?> TryGenerateCodeAsync(
        string machineDisplayId,
        int days,
        int hours,
        int minutes,
        bool lifetime,
        CancellationToken cancellationToken = default);
}
