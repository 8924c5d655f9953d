using Detour.Models.App;

namespace Detour.Services.App;

public interface ISpeedTestService
{
    Task<SpeedTestResult> RunAsync(
        string? serverId,
        IProgress<SpeedTestProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
