/*
 * Contract for announcing this install to the license server at startup.
 */
namespace Detour.Services.App;

public interface IInstallRegistrationService
{
    Task RegisterOnStartupAsync(CancellationToken cancellationToken = default);
}
