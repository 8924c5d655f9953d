/*
 * Records and JSON-bound classes describe speed test data: server definitions, the options offered
 * for choosing a server, the probe lists returned by Yandex, and the outcome of one run. The
 * Yandex classes deserialize through System.Text.Json using the lowercase names in their
 * attributes.
 */
namespace Detour.Models.App;

/// <summary>
/// Each measurement is nullable, so any of them can be missing independently of the others, and
/// ErrorMessage defaults to null.
/// </summary>
public sealed record SpeedTestResult(
    double? PingMs,
    double? DownloadMbps,
    double? UploadMbps,
    bool Success,
    string? ErrorMessage = null);

public sealed record SpeedTestServerDefinition(
    string Id,
    SpeedTestProvider Provider,
    string BaseUrl,
    int DownloadBytes,
    int UploadBytes,
    bool SupportsUpload = true,
    string? PingUrl = null,
    string? DownloadUrl = null,
    string? UploadUrl = null);

public sealed record SpeedTestServerOption(
    string Id,
    string Label);

/// <summary>Ответ Яндекса с пробами задержки, скачивания и отдачи.</summary>
public sealed class YandexSpeedTestProbes
{
    [System.Text.Json.Serialization.JsonPropertyName("latency")]
    public YandexSpeedTestProbeGroup Latency { get; init; } = new();

    [System.Text.Json.Serialization.JsonPropertyName("download")]
    public YandexSpeedTestProbeGroup Download { get; init; } = new();

    [System.Text.Json.Serialization.JsonPropertyName("upload")]
    public YandexSpeedTestProbeGroup Upload { get; init; } = new();
}

public sealed class YandexSpeedTestProbeGroup
{
    [System.Text.Json.Serialization.JsonPropertyName("probes")]
    public List<YandexSpeedTestProbe> Probes { get; init; } = new();
}

public sealed class YandexSpeedTestProbe
{
    [System.Text.Json.Serialization.JsonPropertyName("size")]
    public int? Size { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("url")]
    public string Url { get; init; } = string.Empty;

    /// <summary>
    /// When the JSON omits timeout, the property keeps the initializer's value of 60.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("timeout")]
    public int Timeout { get; init; } = 60;
}
