/*
 * Holds the revoked machine ids as a list that starts out empty.
 */
namespace Detour.Models;

public sealed class LicenseRevocationList
{
    public List<string> RevokedMachineIds { get; set; } = new();
}
