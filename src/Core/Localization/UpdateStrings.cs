/*
 * Messages for the update check, download and apply stages, held as init-only strings defaulting
 * to empty. It also holds the update window's title, startup-check text and skip button.
 */
namespace Detour.Core.Localization;

public sealed class UpdateStrings
{
    public string NotConfigured { get; init; } = string.Empty;
    public string VersionReadFailed { get; init; } = string.Empty;
    public string UpdateAvailable { get; init; } = string.Empty;
    public string UpToDate { get; init; } = string.Empty;
    public string CheckFailed { get; init; } = string.Empty;
    public string ManualDownloadHint { get; init; } = string.Empty;
    /// <summary>
    /// DownloadConfirmTitle and DownloadConfirm pair a dialog title with its body. Download and
    /// apply then each have their own success and failure entries.
    /// </summary>
    public string DownloadConfirmTitle { get; init; } = string.Empty;
    public string DownloadConfirm { get; init; } = string.Empty;
    public string DownloadCancelled { get; init; } = string.Empty;
    public string Downloading { get; init; } = string.Empty;
    public string DownloadComplete { get; init; } = string.Empty;
    public string DownloadFailed { get; init; } = string.Empty;
    public string ApplyComplete { get; init; } = string.Empty;
    public string ApplyFailed { get; init; } = string.Empty;
    public string InvalidPackage { get; init; } = string.Empty;
    public string NoPackageOrInstaller { get; init; } = string.Empty;
    public string WindowTitle { get; init; } = string.Empty;
    public string StartupChecking { get; init; } = string.Empty;
    public string SkipButton { get; init; } = string.Empty;
}
