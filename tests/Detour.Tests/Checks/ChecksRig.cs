using Detour.Services.App;
using Detour.Services.Zapret;
using Detour.Tests.TestSupport;

namespace Detour.Tests.Checks;

/// <summary>
/// The checking services joined as ServiceConfigurator joins them, over the bypass rig, with the
/// network kept on this machine: stubs/curl (the stand-in for Windows' curl.exe) on PATH, split the
/// way the program splits it; every curl probe sent to a closed loopback proxy, so no real site is
/// reached (loopback targets excepted); and the diagnostics' IPv6 ping aimed at ::1.
/// </summary>
internal sealed class ChecksRig : IDisposable
{
    private static readonly string[] Variables = ["PATH", "ALL_PROXY", "NO_PROXY", "DETOUR_IPV6_PROBE"];
    private readonly Dictionary<string, string?> _previous = Variables.ToDictionary(v => v, Environment.GetEnvironmentVariable);

    public ChecksRig()
    {
        // .NET reads the proxy variables once, on first use: read now, the program's own HttpClients
        // (licence, speed test) keep going direct, and only the curl processes see the proxy.
        _ = HttpClient.DefaultProxy;
        // The program splits PATH at ';', Linux at ':'; ":;" keeps both lists whole.
        Environment.SetEnvironmentVariable("PATH", $"{_previous["PATH"]}:;{Path.Combine(StubsFolder, "curl")}");
        Environment.SetEnvironmentVariable("ALL_PROXY", "http://127.0.0.1:9");
        Environment.SetEnvironmentVariable("NO_PROXY", "127.0.0.1,localhost");
        Environment.SetEnvironmentVariable("DETOUR_IPV6_PROBE", "::1");

        Curl = new CurlAvailabilityService();
        History = new StrategyHistoryService(Bypass.Settings);
        // The licence service is not reached: preflight stops earlier on Linux (no bundle, or the
        // Windows-only administrator check).
        Preflight = new ZapretPreflightService(Bypass.Paths, Bypass.Bootstrap, Bypass.Status, Curl, null!, new LegacyBypassCleanupService());
        Picker = new ZapretStrategyPickerService(
            Bypass.Strategies, Bypass.Runner, Connectivity, Bypass.Process, Bypass.Status, Bypass.Settings, Curl, History);
        QuickFix = new QuickFixService(
            Preflight, Curl, Bypass.Status, Bypass.Process, Picker, Bypass.Strategies, Bypass.Settings, Connectivity);
        Diagnostics = new ZapretDiagnosticsService(Bypass.Paths, Bypass.Status, Connectivity, Curl);
    }

    public static string StubsFolder
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent!;
            return Path.Combine(dir.FullName, "stubs");
        }
    }

    public BypassRig Bypass { get; } = new();
    public ZapretConnectivityService Connectivity { get; } = new();
    public CurlAvailabilityService Curl { get; }
    public StrategyHistoryService History { get; }
    public ZapretPreflightService Preflight { get; }
    public ZapretStrategyPickerService Picker { get; }
    public QuickFixService QuickFix { get; }
    public ZapretDiagnosticsService Diagnostics { get; }

    public void Dispose()
    {
        Bypass.Dispose();
        foreach (var (name, value) in _previous)
            Environment.SetEnvironmentVariable(name, value);
    }
}

/// <summary>
/// Reports on the caller's thread, in order (Progress&lt;T&gt; posts to the thread pool).
/// </summary>
internal sealed class SyncProgress<T>(Action<T> report) : IProgress<T>
{
    public void Report(T value) => report(value);
}
