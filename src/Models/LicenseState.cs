/*
 * Mutable license and trial record for one machine. It holds an expiry date or lifetime flag,
 * redemption and trial counters, hashes of used codes and an Integrity string.
 */
namespace Detour.Models;

public sealed class LicenseState
{
    public DateTime? ExpiresAtUtc { get; set; }
    public bool IsLifetime { get; set; }
    public string? MachineHashHex { get; set; }
    public bool TrialConsumed { get; set; }
    public bool HasRedeemedLicense { get; set; }
    public int TrialAutoPickRunsUsed { get; set; }
    /// <summary>UTC calendar day (yyyy-MM-dd) for trial bypass accounting.</summary>
    public string? TrialUsageDayUtc { get; set; }
    /// <summary>
    /// Counts seconds for the day named in TrialUsageDayUtc.
    /// </summary>
    public int TrialBypassSecondsUsedToday { get; set; }
    public List<string> UsedCodeHashes { get; set; } = new();
    public string? Integrity { get; set; }
}
