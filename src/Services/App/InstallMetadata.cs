/*
 * Supplies the host name sent along with install registration requests.
 */
namespace Detour.Services.App;

internal static class InstallMetadata
{
    public static string Hostname => Environment.MachineName;
}
