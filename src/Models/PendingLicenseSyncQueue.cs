/*
 * Queue of license codes, each paired with a machine id and its UTC queue time.
 */
namespace Detour.Models;

public sealed class PendingLicenseSyncQueue
{
    public List<PendingLicenseSyncEntry> Entries { get; set; } = new();
}

public sealed class PendingLicenseSyncEntry
{
    public string Code { get; set; } = string.Empty;
    public string MachineId { get; set; } = string.Empty;
    public DateTime QueuedAtUtc { get; set; }
}
