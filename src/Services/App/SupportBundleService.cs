/*
 * Builds a zip of diagnostics under the app data "support" folder and returns its path. It holds
 * an app and OS summary, the support export of settings, recent winws output kept in memory, up to
 * 500 lines of the winws file log, and the strategies catalog when that file exists. Text entries
 * go through AddTextEntryAsync, and BuildAppInfo supplies the summary.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Detour.Core;
using Detour.Core.Constants;
using Detour.Services.Zapret;
namespace Detour.Services.App;

public sealed class SupportBundleService : ISupportBundleService
{
    private readonly IFileLogService _fileLogService;
    private readonly IAppSettingsService _settingsService;
    private readonly ICurlAvailabilityService _curlAvailability;
    private readonly IZapretPaths _paths;
    private readonly IWinwsProcessService _winwsProcess;

    public SupportBundleService(
        IFileLogService fileLogService,
        IAppSettingsService settingsService,
        ICurlAvailabilityService curlAvailability,
        IZapretPaths paths,
        IWinwsProcessService winwsProcess)
    {
        _fileLogService = fileLogService;
        _settingsService = settingsService;
        _curlAvailability = curlAvailability;
        _paths = paths;
        _winwsProcess = winwsProcess;
    }

    public async Task<string> CreateBundleAsync(CancellationToken cancellationToken = default)
    {
        var supportRoot = Path.Combine(AppDataPaths.Root, "support");
        Directory.CreateDirectory(supportRoot);

        // Local time down to the second; a second bundle made within the same second gets the same
        // name, and FileMode.Create overwrites it.
        var fileName = $"{AppIdentity.Name}-support-{DateTime.Now:yyyyMMdd-HHmmss}.zip";
        var zipPath = Path.Combine(supportRoot, fileName);

        // The archive is disposed inside this block, before the stream, so the zip's central
        // directory is flushed. The path is returned only after the file is complete.
        await using (var stream = new FileStream(zipPath, FileMode.Create, FileAccess.Write))
        {
            using var archive = new ZipArchive(stream, ZipArchiveMode.Create);

            await AddTextEntryAsync(archive, "app-info.txt", BuildAppInfo(), cancellationToken);
            await AddTextEntryAsync(archive, "settings.json", _settingsService.ExportJsonForSupport(), cancellationToken);
            await AddTextEntryAsync(
                archive,
                "winws-recent.log",
                string.Join(Environment.NewLine, _winwsProcess.GetRecentLogs()),
                cancellationToken);
            await AddTextEntryAsync(
                archive,
                "file-logs-winws.txt",
                string.Join(Environment.NewLine, _fileLogService.ReadRecentLines("winws", maxLines: 500)),
                cancellationToken);

            // Copied byte for byte as "strategies.json"; leaving it out when absent keeps bundle
            // creation from failing.
            if (File.Exists(_paths.StrategiesCatalogFile))
            {
                archive.CreateEntryFromFile(_paths.StrategiesCatalogFile, "strategies.json");
            }
        }

        return zipPath;
    }

    /// <summary>
    /// One line per item. The curl status message is appended as given, without a label.
    /// </summary>
    private string BuildAppInfo()
    {
        return new StringBuilder()
            .AppendLine($"{AppIdentity.Name} {AppVersion.DisplayVersion}")
            .AppendLine($"Informational: {AppVersion.InformationalVersion}")
            .AppendLine($"OS: {Environment.OSVersion}")
            .AppendLine($"64-bit: {Environment.Is64BitOperatingSystem}")
            .AppendLine(_curlAvailability.StatusMessage)
            .AppendLine($"Bypass running: {_winwsProcess.IsManagedProcessRunning}")
            .ToString();
    }

    /// <summary>
    /// Encoding.UTF8.GetBytes writes no byte-order mark, so each entry is plain UTF-8. The
    /// cancellation token is only observed during the write itself.
    /// </summary>
    private static async Task AddTextEntryAsync(
        ZipArchive archive,
        string name,
        string content,
        CancellationToken cancellationToken)
    {
        var entry = archive.CreateEntry(name);
        await using var entryStream = entry.Open();
        var bytes = Encoding.UTF8.GetBytes(content);
        await entryStream.WriteAsync(bytes, cancellationToken);
    }
}
