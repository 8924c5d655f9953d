/*
 * Builds each bypass service once over a fresh data folder, passing the one shared settings, paths
 * and log objects to every constructor. The constructor works in dependency order. The exclude
 * list and filter modes feed bootstrap and the arguments builder, the process service feeds
 * status, and bootstrap, status and a licence service with no trial feed the preflight that the
 * runner wraps. Dispose stops winws, closes the log, then restores and deletes the data folder.
 */
using Detour.Services.App;
using Detour.Services.Zapret;

namespace Detour.Tests.TestSupport;

/// <summary>
/// The bypass services joined as ServiceConfigurator joins them, over a fresh data folder.
/// </summary>
internal sealed class BypassRig : IDisposable
{
    public BypassRig()
    {
        ExcludeList = new ZapretUserExcludeListService(Settings, Paths);
        FilterModes = new ZapretSettingsService(Paths);
        Bootstrap = new ZapretBootstrapService(Paths, ExcludeList);
        Strategies = new ZapretStrategyService(new StrategyCatalogService(Paths), Settings, Paths);
        Arguments = new WinwsArgumentsBuilder(Paths, FilterModes, ExcludeList);
        Process = new WinwsProcessService(Paths, FileLog);
        Status = new ZapretStatusService(Paths, Process);
        // The licence service of a fresh data folder, with no trial begun.
        var remote = new RemoteLicenseService();
        var license = new LicenseService(new LicenseRevocationService(), remote, new LicenseSyncService(remote));
        var preflight = new ZapretPreflightService(
            Paths, Bootstrap, Status, new CurlAvailabilityService(), license, new LegacyBypassCleanupService());
        Runner = new ZapretRunnerService(preflight, new TrialUsageService(license), Arguments, Process, Settings, Paths);
    }

    /// <summary>
    /// Declared first because property initializers run in textual order before the constructor
    /// body, so XDG_CONFIG_HOME already points at the fresh folder when Settings, Paths and FileLog
    /// are built.
    /// </summary>
    public TestDataFolder Data { get; } = new();
    public AppSettingsService Settings { get; } = new();
    public ZapretPaths Paths { get; } = new();
    public FileLogService FileLog { get; } = new();
    public ZapretUserExcludeListService ExcludeList { get; }
    public ZapretSettingsService FilterModes { get; }
    public ZapretBootstrapService Bootstrap { get; }
    public ZapretStrategyService Strategies { get; }
    public WinwsArgumentsBuilder Arguments { get; }
    public WinwsProcessService Process { get; }
    public ZapretStatusService Status { get; }
    public ZapretRunnerService Runner { get; }

    /// <summary>
    /// Puts stubs/winws/winws.exe where the program looks for winws.exe.
    /// </summary>
    public void InstallWinwsStandIn()
    {
        // Walks up from the test output folder until an ancestor holds a "stubs" directory; if no
        // ancestor does, the walk ends in a NullReferenceException at the root.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            dir = dir.Parent!;
        // A fresh data folder has no bin directory yet, and File.Copy does not create one.
        Directory.CreateDirectory(Paths.BinDirectory);
        // With overwrite, the method can be called more than once on the same rig.
        File.Copy(Path.Combine(dir.FullName, "stubs", "winws", "winws.exe"), Paths.WinWsExecutable, overwrite: true);
    }

    public void Dispose()
    {
        // Stops any winws a test started before the log and folder go; Dispose cannot await, so
        // the task is waited on synchronously.
        Process.StopAsync().GetAwaiter().GetResult();
        FileLog.Dispose();
        // Done last, so XDG_CONFIG_HOME is restored only after nothing else uses the folder.
        Data.Dispose();
    }
}
