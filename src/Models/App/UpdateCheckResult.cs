/*
 * Carries an update check outcome with versions, URLs, a message and an optional hash and
 * signature, and a download outcome with success and message.
 */
namespace Detour.Models.App;

public sealed record UpdateCheckResult(
    bool UpdateAvailable,
    string CurrentVersion,
    string LatestVersion,
    string PackageUrl,
    string DownloadUrl,
    string Message,
    string? PackageSha256 = null,
    string? Signature = null);

/// <summary>Результат скачивания обновления.</summary>
public sealed record UpdateDownloadResult(
    bool Success,
    string Message);
