using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

/// <summary>
/// Starts and stops the bypass, and installs or removes it as the Windows service "zapret".
/// Failures are thrown with a message meant for the user.
/// </summary>
public interface IZapretRunnerService
{
    Task StartBypassAsync(BypassStrategy strategy, CancellationToken cancellationToken = default);

    Task StopBypassAsync(CancellationToken cancellationToken = default);

    Task InstallServiceAsync(BypassStrategy strategy);

    Task RemoveServiceAsync();
}
