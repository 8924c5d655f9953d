/*
 * Builds the runtime status of zapret for the UI without launching sc.exe on every refresh.
 * GetStatus runs under one lock and checks the bypass process on every call. It reuses a whole
 * snapshot for three seconds, and reuses the service state and installed strategy for fifteen. If
 * only the bypass flag changed inside the short window, a new snapshot copies the cached fields
 * with the new flag. Service state comes from the text that sc.exe prints, and the strategy comes
 * from a registry value. A failure in either reads as not installed or as no strategy.
 */
using System.Diagnostics;
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

/// <summary>
/// Runtime-статус zapret без лишнего sc.exe при каждом обновлении UI.
/// Служебные запросы кэшируются.
/// </summary>
public sealed class ZapretStatusService : IZapretStatusService
{
    /// <summary>
    /// Window in which GetStatus returns its last snapshot instead of rebuilding it.
    /// </summary>
    private static readonly TimeSpan CacheTtl = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Separate, longer window for the sc.exe query and the registry read.
    /// </summary>
    private static readonly TimeSpan SlowCacheTtl = TimeSpan.FromSeconds(15);

    private readonly IZapretPaths _paths;
    private readonly IWinwsProcessService _processService;

    private ZapretRuntimeStatus? _cache;
    private DateTime _cacheUtc;
    private ServiceState _cachedServiceState;
    private string? _cachedInstalledStrategy;
    private readonly object _sync = new();
    /// <summary>
    /// Starting at MinValue makes the first call query, since the gap from MinValue far exceeds
    /// fifteen seconds.
    /// </summary>
    private DateTime _serviceCacheUtc = DateTime.MinValue;
    private DateTime _strategyCacheUtc = DateTime.MinValue;

    public ZapretStatusService(IZapretPaths paths, IWinwsProcessService processService)
    {
        _paths = paths;
        _processService = processService;
    }

    public ZapretRuntimeStatus GetStatus()
    {
        lock (_sync)
        {
            var now = DateTime.UtcNow;
            // Read before the cache test, so a started or stopped bypass shows at once, even
            // inside the three-second window.
            var bypassRunning = IsBypassProcessRunning();

            // Example: a snapshot taken at 10.0 s is reused at 12.5 s but rebuilt at 13.0 s.
            if (_cache is not null && now - _cacheUtc < CacheTtl)
            {
                if (_cache.IsBypassRunning == bypassRunning)
                    return _cache;

                _cache = new ZapretRuntimeStatus
                {
                    IsZapretFound = _cache.IsZapretFound,
                    IsBypassRunning = bypassRunning,
                    IsServiceInstalled = _cache.IsServiceInstalled,
                    IsServiceRunning = _cache.IsServiceRunning,
                    InstalledStrategy = _cache.InstalledStrategy
                };
                // Restamping gives the patched snapshot another full three seconds from now.
                _cacheUtc = now;
                return _cache;
            }

            // On a rebuild these two values may still come from their 15-second caches, so a fresh
            // snapshot can carry service data up to fifteen seconds old.
            var serviceState = GetServiceStateCached(now);
            var installedStrategy = GetInstalledStrategyCached(now);

            _cache = new ZapretRuntimeStatus
            {
                IsZapretFound = _paths.IsValidInstallation,
                IsBypassRunning = bypassRunning,
                IsServiceInstalled = serviceState != ServiceState.NotInstalled,
                IsServiceRunning = serviceState == ServiceState.Running,
                InstalledStrategy = installedStrategy
            };
            _cacheUtc = now;
            return _cache;
        }
    }

    private bool IsBypassProcessRunning()
    {
        // A process started by the app counts first; otherwise any process named winws counts,
        // including one started outside the app.
        if (_processService.IsManagedProcessRunning)
            return true;

        try
        {
            return Process.GetProcessesByName("winws").Length > 0;
        }
        catch
        {
            // If the process list can't be read, the bypass is reported as not running.
            return false;
        }
    }

    private ServiceState GetServiceStateCached(DateTime nowUtc)
    {
        // Example: a query at 0 s is reused at 14 s and repeated at 15 s.
        if (nowUtc - _serviceCacheUtc < SlowCacheTtl)
            return _cachedServiceState;

        _cachedServiceState = QueryServiceState("zapret");
        _serviceCacheUtc = nowUtc;
        return _cachedServiceState;
    }

    private string? GetInstalledStrategyCached(DateTime nowUtc)
    {
        if (nowUtc - _strategyCacheUtc < SlowCacheTtl)
            return _cachedInstalledStrategy;

        _cachedInstalledStrategy = ReadInstalledStrategy();
        _strategyCacheUtc = nowUtc;
        return _cachedInstalledStrategy;
    }

    private static string? ReadInstalledStrategy()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                @"System\CurrentControlSet\Services\zapret");
            // Null when the key or the value is missing, or when the value is not a string.
            return key?.GetValue("zapret-discord-youtube") as string;
        }
        catch
        {
            return null;
        }
    }

    private static ServiceState QueryServiceState(string serviceName)
    {
        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = "sc.exe",
                Arguments = $"query \"{serviceName}\"",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using var process = Process.Start(startInfo);
            if (process is null)
                return ServiceState.NotInstalled;

            var output = process.StandardOutput.ReadToEnd();
            // The output is read to the end before the bounded wait. Only the text is used; the
            // exit code is not checked.
            process.WaitForExit(3000);

            // Output containing "1060" or "does not exist" counts as a missing service.
            if (output.Contains("1060", StringComparison.Ordinal)
                || output.Contains("does not exist", StringComparison.OrdinalIgnoreCase))
            {
                return ServiceState.NotInstalled;
            }

            // Any other output is running only if it contains the uppercase word RUNNING. For
            // example, a STOP_PENDING service reads as stopped.
            return output.Contains("RUNNING", StringComparison.Ordinal)
                ? ServiceState.Running
                : ServiceState.Stopped;
        }
        catch
        {
            // A failed launch or read reports not installed, so GetStatus then shows
            // IsServiceInstalled as false.
            return ServiceState.NotInstalled;
        }
    }

    private enum ServiceState
    {
        NotInstalled = 0,
        Stopped = 1,
        Running = 2
    }
}
