using System.Text.Json;
using Detour.Core.Localization;
using Detour.Models.App;

namespace Detour.Services.App;

/// <summary>
/// The public probe list of Yandex's internet meter: URLs to time a ping, a download and an
/// upload against, in three groups.
/// </summary>
public static class YandexSpeedTestClient
{
    private const string ProbesUrl = "https://yandex.ru/internet/api/v0/get-probes";
    private const string MeterPage = "https://yandex.ru/internet/";

    public static async Task<YandexSpeedTestProbes> FetchProbesAsync(HttpClient http, CancellationToken cancellationToken)
    {
        using var request = CreateRequest(HttpMethod.Get, ProbesUrl);
        using var response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        return await JsonSerializer.DeserializeAsync<YandexSpeedTestProbes>(stream, cancellationToken: cancellationToken).ConfigureAwait(false)
            ?? new YandexSpeedTestProbes();
    }

    /// <summary>
    /// Each phase takes the first probe of its group; an empty group fails that phase.
    /// </summary>
    public static YandexSpeedTestProbe SelectLatencyProbe(YandexSpeedTestProbes probes) =>
        probes.Latency.Probes.FirstOrDefault() ?? throw new InvalidOperationException(AppCopy.SpeedTest.PingFailed);

    public static YandexSpeedTestProbe SelectDownloadProbe(YandexSpeedTestProbes probes) =>
        probes.Download.Probes.FirstOrDefault() ?? throw new InvalidOperationException(AppCopy.SpeedTest.DownloadFailed);

    public static YandexSpeedTestProbe SelectUploadProbe(YandexSpeedTestProbes probes) =>
        probes.Upload.Probes.FirstOrDefault() ?? throw new InvalidOperationException(AppCopy.SpeedTest.UploadFailed);

    /// <summary>
    /// The probe hosts serve the meter page, so requests go out as if from it.
    /// </summary>
    public static HttpRequestMessage CreateRequest(HttpMethod method, string url)
    {
        var request = new HttpRequestMessage(method, url);
        request.Headers.Referrer = new Uri(MeterPage);
        request.Headers.TryAddWithoutValidation("Origin", "https://yandex.ru");
        return request;
    }
}
