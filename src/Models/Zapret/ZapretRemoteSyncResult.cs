/*
 * Reports a remote sync outcome: up-to-date flag, commit hash and per-kind change counts.
 */
using System.Collections.Generic;

namespace Detour.Models.Zapret;

public sealed class ZapretRemoteSyncResult
{
    public bool AlreadyUpToDate { get; init; }

    public string? CommitSha { get; init; }

    public int StrategiesAdded { get; init; }

    public int StrategiesUpdated { get; init; }

    public int ListsUpdated { get; init; }

    public int BinsUpdated { get; init; }

    public IReadOnlyList<string> Details { get; init; } = [];

    /// <summary>
    /// Sums all four counters; 2 added, 1 updated, 3 lists, 0 bins gives 6.
    /// </summary>
    public int ChangedCount =>
        StrategiesAdded + StrategiesUpdated + ListsUpdated + BinsUpdated;
}
