/*
 * Finds curl.exe, first in the system folder and then in each PATH directory, and caches the
 * result for a limited time. The constructor runs Refresh once. Later Refresh calls reuse a found
 * path for five minutes while the file still exists and reuse a negative result for one minute,
 * then search again.
 */
using System.IO;

namespace Detour.Services.App;

/// <summary>
/// Проверка наличия curl.exe с кэшированием пути.
/// Отрицательный результат кэшируется коротко, чтобы подхватить установку curl без вечного кэша.
/// </summary>
public sealed class CurlAvailabilityService : ICurlAvailabilityService
{
    public bool IsAvailable { get; private set; }
    public string? ResolvedPath { get; private set; }
    public string StatusMessage { get; private set; } = "Проверка curl.exe…";

    /// <summary>
    /// MinValue makes the first Refresh always search.
    /// </summary>
    private DateTime _checkedUtc = DateTime.MinValue;
    private static readonly TimeSpan PositiveCacheTtl = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan NegativeCacheTtl = TimeSpan.FromMinutes(1);

    public CurlAvailabilityService()
    {
        Refresh();
    }

    public void Refresh()
    {
        var now = DateTime.UtcNow;

        // Example: with curl found at time T, a call at T+3 minutes returns at once if the file is
        // still there. A call at T+6 minutes, or after the file is gone, searches again.
        if (IsAvailable && !string.IsNullOrWhiteSpace(ResolvedPath) && now - _checkedUtc < PositiveCacheTtl)
        {
            try
            {
                if (File.Exists(ResolvedPath))
                {
                    StatusMessage = $"curl.exe: {ResolvedPath}";
                    return;
                }
            }
            catch
            {
                // revalidate
            }
        }
        else if (!IsAvailable && now - _checkedUtc < NegativeCacheTtl)
        {
            // Example: with curl not found at T, a call at T+30 seconds keeps the result, and a
            // call at T+70 seconds searches again.
            return;
        }

        var path = FindCurlPath();
        _checkedUtc = now;

        if (path is not null)
        {
            IsAvailable = true;
            ResolvedPath = path;
            StatusMessage = $"curl.exe: {path}";
            return;
        }

        IsAvailable = false;
        ResolvedPath = null;
        StatusMessage = "curl.exe не найден. Установите curl (Windows 10 1803+) или добавьте в PATH.";
    }

    internal static string? FindCurlPath()
    {
        var system32 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "curl.exe");
        if (File.Exists(system32))
        {
            return system32;
        }

        var pathEnv = Environment.GetEnvironmentVariable("PATH");
        if (string.IsNullOrWhiteSpace(pathEnv))
        {
            return null;
        }

        // Entries are split on ';', trimmed, and empty ones dropped. The first directory holding
        // curl.exe wins.
        foreach (var segment in pathEnv.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            try
            {
                // Path.Combine can throw on a malformed segment, and that segment is skipped.
                var candidate = Path.Combine(segment, "curl.exe");
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            catch
            {
                // skip invalid PATH segments
            }
        }

        return null;
    }
}
