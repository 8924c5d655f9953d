/*
 * Keeps a file-backed queue of activation codes, stored with this machine's id, that the license
 * server has not yet accepted, and replays them against the server. Enqueue adds codes, skipping
 * duplicates; SyncPendingAsync sends each entry and drops it on success or when the server's
 * message shows the code can never succeed. A timestamp limits replays to one per sync interval,
 * which ForceSyncAsync bypasses. A lock guards each read-modify-write of the queue file, while
 * server calls run outside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Detour.Core.Constants;
using Detour.Core.Licensing;
using Detour.Models.App;

namespace Detour.Services.App;

public sealed class LicenseSyncService : ILicenseSyncService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly IRemoteLicenseService _remote;
    private readonly string _queuePath;
    private readonly object _sync = new();
    /// <summary>
    /// MinValue means no sync has run yet, so the first sync is never throttled.
    /// </summary>
    private DateTime _lastSyncUtc = DateTime.MinValue;

    public LicenseSyncService(IRemoteLicenseService remote)
    {
        _remote = remote;
        var root = AppDataPaths.Root;
        Directory.CreateDirectory(root);
        _queuePath = Path.Combine(root, "pending-license-sync.json");
    }

    public void Enqueue(string code)
    {
        if (!_remote.IsConfigured || string.IsNullOrWhiteSpace(code))
            return;

        code = code.Trim();
        var machineId = MachineFingerprint.DisplayId;

        lock (_sync)
        {
            var queue = LoadQueue();
            // Entries are keyed by code and machine id, compared ignoring case, so re-entering the
            // same code in other casing adds nothing.
            var exists = queue.Entries.Any(e =>
                string.Equals(e.Code, code, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(e.MachineId, machineId, StringComparison.OrdinalIgnoreCase));
            if (exists)
                return;

            queue.Entries.Add(new PendingLicenseSyncEntry
            {
                Code = code,
                MachineId = machineId,
                QueuedAtUtc = DateTime.UtcNow,
            });
            SaveQueue(queue);
        }
    }

    public void SyncIfStale()
    {
        if (!_remote.IsConfigured)
            return;
        if (_lastSyncUtc != DateTime.MinValue && DateTime.UtcNow - _lastSyncUtc < ServerConstants.LicenseSyncInterval)
            return;

        try
        {
            // Blocks the caller and swallows any failure, including a failed server call, so a
            // status check never throws from here.
            SyncPendingAsync().GetAwaiter().GetResult();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Clears the timestamp so the throttle in SyncPendingAsync lets this run through.
    /// </summary>
    public Task ForceSyncAsync(CancellationToken cancellationToken = default)
    {
        if (!_remote.IsConfigured)
            return Task.CompletedTask;

        _lastSyncUtc = DateTime.MinValue;
        return SyncPendingAsync(cancellationToken);
    }

    public Task SyncOnStartupAsync(CancellationToken cancellationToken = default)
    {
        if (!_remote.IsConfigured)
            return Task.CompletedTask;

        return SyncPendingAsync(cancellationToken);
    }

    public async Task SyncPendingAsync(CancellationToken cancellationToken = default)
    {
        if (!_remote.IsConfigured)
            return;

        if (_lastSyncUtc != DateTime.MinValue && DateTime.UtcNow - _lastSyncUtc < ServerConstants.LicenseSyncInterval)
            return;

        // The timestamp is set before any call, so a failing or slow run still holds off further
        // attempts for a full interval.
        _lastSyncUtc = DateTime.UtcNow;

        List<PendingLicenseSyncEntry> pending;
        lock (_sync)
        {
            pending = LoadQueue().Entries.ToList();
        }

        if (pending.Count == 0)
            return;

        foreach (var entry in pending)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var result = await _remote.TryActivateAsync(entry.Code, cancellationToken: cancellationToken)
                .ConfigureAwait(false);
            if (result?.Success == true)
            {
                RemoveEntry(entry);
                continue;
            }

            // A null result or any other refusal keeps the entry for the next run.
            if (result is { Success: false } failure && ShouldDropFromQueue(failure.Message))
                RemoveEntry(entry);
        }
    }

    /// <summary>
    /// Matches the listed phrases ignoring case; each marks a code as already used or revoked.
    /// </summary>
    private static bool ShouldDropFromQueue(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return false;

        return message.Contains("уже был", StringComparison.OrdinalIgnoreCase)
               || message.Contains("already been", StringComparison.OrdinalIgnoreCase)
               || message.Contains("уже использован", StringComparison.OrdinalIgnoreCase)
               || message.Contains("already used", StringComparison.OrdinalIgnoreCase)
               || message.Contains("отозван", StringComparison.OrdinalIgnoreCase)
               || message.Contains("revoked", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reloads the file under the lock so entries queued during the sync loop are kept.
    /// </summary>
    private void RemoveEntry(PendingLicenseSyncEntry entry)
    {
        lock (_sync)
        {
            var queue = LoadQueue();
            queue.Entries.RemoveAll(e =>
                string.Equals(e.Code, entry.Code, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(e.MachineId, entry.MachineId, StringComparison.OrdinalIgnoreCase));
            SaveQueue(queue);
        }
    }

    /// <summary>
    /// A missing or unreadable file reads as an empty queue, so a corrupt file loses its pending
    /// codes at the next save.
    /// </summary>
    private PendingLicenseSyncQueue LoadQueue()
    {
        if (!File.Exists(_queuePath))
            return new PendingLicenseSyncQueue();

        try
        {
            return JsonSerializer.Deserialize<PendingLicenseSyncQueue>(File.ReadAllText(_queuePath), JsonOptions)
                   ?? new PendingLicenseSyncQueue();
        }
        catch
        {
            return new PendingLicenseSyncQueue();
        }
    }

    private void SaveQueue(PendingLicenseSyncQueue queue) =>
        File.WriteAllText(_queuePath, JsonSerializer.Serialize(queue, JsonOptions));
}
