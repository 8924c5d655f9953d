using Detour.Core.Localization;

namespace Detour.Services.Zapret;

/// <summary>
/// Read on every tray tooltip refresh; the result is kept for 30 s because the BFE query starts
/// sc.exe.
/// </summary>
public sealed class InfrastructureStatusService(IZapretPaths paths) : IInfrastructureStatusService
{
    private static readonly TimeSpan CacheTtl = TimeSpan.FromSeconds(30);
    private readonly object _sync = new();
    private InfrastructureStatus? _cache;
    private DateTime _cacheUtc;

    public InfrastructureStatus GetStatus()
    {
        lock (_sync)
        {
            if (_cache is not null && DateTime.UtcNow - _cacheUtc < CacheTtl)
                return _cache;

            var winDivert = Directory.Exists(paths.BinDirectory)
                            && Directory.EnumerateFiles(paths.BinDirectory, "*.sys").Any();
            _cache = new InfrastructureStatus(winDivert, ProcessHelper.IsServiceRunning("BFE"));
            _cacheUtc = DateTime.UtcNow;
            return _cache;
        }
    }
}

public static class InfrastructureStatusFormatter
{
    /// <summary>
    /// E.g. "WinDivert OK · BFE stopped"; the tray puts it after the bypass state.
    /// </summary>
    public static string FormatTooltipSuffix(InfrastructureStatus status) =>
        (status.WinDivertPresent ? AppCopy.Tray.InfrastructureWinDivertOk : AppCopy.Tray.InfrastructureWinDivertMissing)
        + " · "
        + (status.BfeRunning ? AppCopy.Tray.InfrastructureBfeOk : AppCopy.Tray.InfrastructureBfeStopped);
}
