/*
 * Speed-test screen text held as init-only strings that start empty. Blank lines and a section
 * comment group the entries into controls, metric titles, server names, per-phase progress and end
 * states.
 */
namespace Detour.Core.Localization;

public sealed class SpeedTestStrings
{
    public string Title { get; init; } = string.Empty;
    public string Hint { get; init; } = string.Empty;
    public string Start { get; init; } = string.Empty;

    public string PingTitle { get; init; } = string.Empty;
    public string DownloadTitle { get; init; } = string.Empty;
    public string UploadTitle { get; init; } = string.Empty;
    public string ServerLabel { get; init; } = string.Empty;
    /// <summary>
    /// Eight Server entries name the selectable test servers, separate from ServerLabel.
    /// </summary>
    public string ServerCloudflare { get; init; } = string.Empty;

    public string ServerGoogle { get; init; } = string.Empty;
    public string ServerYandex { get; init; } = string.Empty;
    public string ServerMicrosoft { get; init; } = string.Empty;
    public string ServerTele2Sweden { get; init; } = string.Empty;
    public string ServerLibrespeedGermany { get; init; } = string.Empty;
    public string ServerLibrespeedNetherlands { get; init; } = string.Empty;
    public string ServerOvhFrance { get; init; } = string.Empty;

    public string MeasuringPing { get; init; } = string.Empty;
    public string MeasuringDownload { get; init; } = string.Empty;
    public string MeasuringUpload { get; init; } = string.Empty;

    // --- терминальные состояния ---
    public string Complete { get; init; } = string.Empty;
    public string Cancelled { get; init; } = string.Empty;
    public string Failed { get; init; } = string.Empty;
    /// <summary>
    /// PingFailed, DownloadFailed and UploadFailed let a failure name the phase it occurred in,
    /// alongside the generic Failed.
    /// </summary>
    public string PingFailed { get; init; } = string.Empty;
    public string DownloadFailed { get; init; } = string.Empty;
    public string UploadFailed { get; init; } = string.Empty;
    /// <summary>
    /// The two ValueFormat entries are named as formats for the measured ping and speed values.
    /// </summary>
    public string PingValueFormat { get; init; } = string.Empty;
    public string SpeedValueFormat { get; init; } = string.Empty;
}
