using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IZapretRemoteSyncService
{
    /// <summary>
    /// Takes the strategies, lists and fake payloads of the upstream bundle's head commit into the
    /// data folder. Throws when GitHub can't be reached; the local files then stay as they were.
    /// </summary>
    Task<ZapretRemoteSyncResult> SyncFromGitHubAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// The quiet sync at start-up: at most once in a while, and never throws.
    /// </summary>
    Task SyncOnStartupAsync(CancellationToken cancellationToken = default);
}
