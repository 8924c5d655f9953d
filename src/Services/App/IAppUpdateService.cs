using Detour.Models.App;

namespace Detour.Services.App;

public interface IAppUpdateService
{
    Task<UpdateCheckResult> CheckForUpdatesAsync(CancellationToken cancellationToken = default);

    Task<UpdateDownloadResult> DownloadAndApplyUpdateAsync(
        string? packageUrl,
        string? installerUrl,
        IProgress<int>? progress = null,
        CancellationToken cancellationToken = default,
        string? expectedVersion = null,
        string? packageSha256 = null,
        string? signature = null);
}
