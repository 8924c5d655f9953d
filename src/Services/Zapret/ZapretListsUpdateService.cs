/*
 * Forwards a lists update straight to the remote sync service, passing the cancellation token
 * through and returning its result unchanged.
 */
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public sealed class ZapretListsUpdateService : IZapretListsUpdateService
{
    private readonly IZapretRemoteSyncService _sync;

    public ZapretListsUpdateService(IZapretRemoteSyncService sync)
    {
        _sync = sync;
    }

    public Task<ZapretRemoteSyncResult> UpdateListsAsync(CancellationToken cancellationToken = default)
        => _sync.SyncFromGitHubAsync(cancellationToken);
}
