namespace Detour.Core.Licensing;

/// <summary>
/// Computers that need no licence, by machine ID (XXXX-XXXX). The list ships empty.
/// </summary>
public static class LicenseDeveloperExemption
{
    private static readonly string[] MachineIds = [];

    public static bool IsCurrentMachine() =>
        MachineIds.Contains(MachineFingerprint.DisplayId, StringComparer.OrdinalIgnoreCase);
}
