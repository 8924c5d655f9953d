using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IZapretListsUpdateService
{
    Task<ZapretRemoteSyncResult> UpdateListsAsync(CancellationToken cancellationToken = default);
}
