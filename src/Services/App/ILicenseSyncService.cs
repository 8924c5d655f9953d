namespace Detour.Services.App;

/// <summary>
/// Codes wait in a queue file until the server accepts them or rejects them for good.
/// </summary>
public interface ILicenseSyncService
{
    void Enqueue(string code);

    void SyncIfStale();

    Task ForceSyncAsync(CancellationToken cancellationToken = default);

    Task SyncOnStartupAsync(CancellationToken cancellationToken = default);
}
