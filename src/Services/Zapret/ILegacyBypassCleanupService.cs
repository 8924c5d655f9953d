namespace Detour.Services.Zapret;

/// <summary>
/// Finds and removes the Windows services in LegacyBypassConstants.ConflictingServiceNames.
/// </summary>
public interface ILegacyBypassCleanupService
{
    IReadOnlyList<string> FindConflictingServices();

    /// <summary>
    /// Stops and deletes each conflicting service and returns the names that are gone afterwards.
    /// Those still found by FindConflictingServices could not be removed (usually no admin rights).
    /// </summary>
    IReadOnlyList<string> RemoveConflictingServices();
}
