namespace Detour.Services.App;

public interface ILicenseRevocationService
{
    bool IsRevoked(string machineDisplayId);

    void ForceRefresh();

    void RefreshIfStale();

    Task RefreshOnStartupAsync(CancellationToken cancellationToken = default);

    Task RefreshAsync(CancellationToken cancellationToken = default);
}
