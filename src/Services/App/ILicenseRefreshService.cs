/*
 * Contract for starting and stopping periodic license status refresh.
 */
namespace Detour.Services.App;

public interface ILicenseRefreshService
{
    void Start();

    void Stop();
}
