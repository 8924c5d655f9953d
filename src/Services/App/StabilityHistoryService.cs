/*
 * Keeps a bounded, persisted history of connectivity samples, each scored from two service checks
 * and whether the bypass is active. The constructor loads any saved JSON file from the app data
 * folder. Record appends under a lock and marks the list dirty, and a timer writes the file every
 * 30 seconds when something has changed. Dispose writes any pending changes one last time and
 * stops further recording and timer saves.
 */
using Detour.Core.Constants;
using Detour.Models.App;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace Detour.Services.App;

public sealed class StabilityHistoryService : IStabilityHistoryService, IDisposable
{
    /// <summary>
    /// Past this count the oldest samples are dropped, both on load and on record.
    /// </summary>
    private const int MaxSamples = 2016;
    private static readonly TimeSpan SaveDebounce = TimeSpan.FromSeconds(30);
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = false };

    private readonly string _historyPath;
    private readonly List<StabilitySample> _samples = new();
    private readonly object _sync = new();
    private readonly Timer _saveTimer;
    private bool _isDirty;
    private bool _isDisposed;

    public StabilityHistoryService()
    {
        var dir = AppDataPaths.Root;
        Directory.CreateDirectory(dir);
        _historyPath = Path.Combine(dir, "stability.json");

        Load();

        // The timer is created only after Load finishes. It first fires after 30 seconds and then
        // every 30 seconds.
        _saveTimer = new Timer(_ => FlushIfDirty(), null, SaveDebounce, SaveDebounce);
    }

    public IReadOnlyList<StabilitySample> GetSamples()
    {
        lock (_sync)
        {
            // Returns a copy so callers can enumerate it without holding the lock.
            return _samples.ToList();
        }
    }

    public IReadOnlyList<StabilitySample> GetRecentSamples(int count)
    {
        if (count <= 0)
        {
            return Array.Empty<StabilitySample>();
        }

        lock (_sync)
        {
            if (_samples.Count <= count)
            {
                return _samples.ToList();
            }

            return _samples.Skip(_samples.Count - count).ToList();
        }
    }

    public void Record(
        bool discordOk,
        bool youtubeOk,
        bool bypassActive,
        long? discordLatencyMs = null,
        long? youtubeLatencyMs = null)
    {
        // A score is 0 whenever the bypass is inactive, whatever the checks say. With the bypass
        // active it is 100 when both checks pass, 55 when one passes and 15 when neither does.
        int score = bypassActive
            ? (discordOk && youtubeOk ? 100 : discordOk || youtubeOk ? 55 : 15)
            : 0;

        lock (_sync)
        {
            if (_isDisposed)
            {
                return;
            }

            _samples.Add(new StabilitySample
            {
                TimestampUtc = DateTime.UtcNow,
                Score = score,
                DiscordLatencyMs = ToStoredLatency(discordLatencyMs),
                YouTubeLatencyMs = ToStoredLatency(youtubeLatencyMs)
            });

            if (_samples.Count > MaxSamples)
            {
                // Trims from the front, so the newest MaxSamples remain.
                _samples.RemoveRange(0, _samples.Count - MaxSamples);
            }

            _isDirty = true;
        }
    }

    public void Dispose()
    {
        lock (_sync)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            if (_isDirty)
            {
                // Saves while still holding the lock, so no Record can slip in between the final
                // save and the disposed flag taking effect.
                SaveLocked();
            }
        }

        _saveTimer.Dispose();
    }

    private void FlushIfDirty()
    {
        lock (_sync)
        {
            if (_isDisposed || !_isDirty)
            {
                return;
            }

            SaveLocked();
        }
    }

    private void Load()
    {
        if (!File.Exists(_historyPath))
        {
            return;
        }

        // A missing, unreadable or malformed file leaves the history empty instead of failing
        // construction.
        try
        {
            var json = File.ReadAllText(_historyPath);
            var data = JsonSerializer.Deserialize<List<StabilitySample>>(json, JsonOptions);
            if (data is null)
            {
                return;
            }

            lock (_sync)
            {
                _samples.Clear();
                // Keeps only the newest MaxSamples entries if the file holds more.
                _samples.AddRange(data.TakeLast(MaxSamples));
            }
        }
        catch
        {
        }
    }

    private void SaveLocked()
    {
        try
        {
            var json = JsonSerializer.Serialize(_samples, JsonOptions);
            File.WriteAllText(_historyPath, json);
            // The dirty flag clears only after a successful write, so a failed save is retried on
            // the next timer tick.
            _isDirty = false;
        }
        catch
        {
        }
    }

    private static int? ToStoredLatency(long? latencyMs)
    {
        // Missing, non-positive or over-60,000 ms latencies are stored as null. For example, 0 and
        // 75,000 become null, while 250 stays 250.
        if (latencyMs is not > 0 or > 60_000)
        {
            return null;
        }

        return (int)latencyMs.Value;
    }
}
