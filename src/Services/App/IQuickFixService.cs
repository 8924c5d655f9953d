using Detour.Models.Zapret;

namespace Detour.Services.App;

/// <summary>
/// Smart setup: checks the environment, picks a strategy when the bypass is off, then confirms that
/// Discord and YouTube open.
/// </summary>
public interface IQuickFixService
{
    Task<QuickFixResult> RunAsync(IProgress<string>? progress = null, CancellationToken cancellationToken = default);
}
