/*
 * Measures ping, download and upload throughput against one of a fixed set of public servers.
 * SpeedTestServerCatalog holds the server definitions and maps an id to a definition and a
 * localized label, falling back to the Cloudflare entry for unknown ids. RunAsync resolves the id
 * and then measures ping, download and, when the server supports it, upload, in that order,
 * reporting each phase to the optional progress sink. The Yandex provider instead takes a separate
 * path that first fetches probe URLs. All requests share one static HttpClient, and any failure
 * other than cancellation becomes an unsuccessful result carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Detour.Core.Localization;
using Detour.Models.App;

namespace Detour.Services.App;

public static class SpeedTestServerCatalog
{
    /// <summary>
    /// Both sizes are decimal (20,000,000 and 5,000,000 bytes) and are shared by every definition.
    /// The download size caps how many bytes MeasureDownloadAsync reads, even when the file served
    /// is larger.
    /// </summary>
    private const int DownloadBytes = 20 * 1000 * 1000;
    private const int UploadBytes = 5 * 1000 * 1000;

    /// <summary>
    /// Servers that give only a base URL get their ping, download and upload paths from the
    /// provider switches in SpeedTestService. Entries with SupportsUpload false set an explicit
    /// PingUrl and DownloadUrl instead.
    /// </summary>
    public static SpeedTestServerDefinition Cloudflare { get; } = new(
        "cloudflare",
        SpeedTestProvider.Cloudflare,
        "https://speed.cloudflare.com",
        DownloadBytes,
        UploadBytes,
        SupportsUpload: true);

    public static SpeedTestServerDefinition Google { get; } = new(
        "google",
        SpeedTestProvider.Google,
        "https://www.gstatic.com",
        DownloadBytes,
        UploadBytes,
        SupportsUpload: false,
        PingUrl: "https://www.gstatic.com/generate_204",
        DownloadUrl: "https://dl.google.com/dl/chrome/install/googlechromestandaloneenterprise64.msi");

    /// <summary>
    /// Its URLs are not derived from BaseUrl, because RunAsync sends this provider to
    /// RunYandexAsync, which fetches probe URLs at run time.
    /// </summary>
    public static SpeedTestServerDefinition Yandex { get; } = new(
        "yandex",
        SpeedTestProvider.Yandex,
        "https://yandex.ru",
        DownloadBytes,
        UploadBytes,
        SupportsUpload: true);

    public static SpeedTestServerDefinition Microsoft { get; } = new(
        "microsoft",
        SpeedTestProvider.Microsoft,
        "https://www.msftconnecttest.com",
        DownloadBytes,
        UploadBytes,
        SupportsUpload: false,
        PingUrl: "http://www.msftconnecttest.com/connecttest.txt",
        DownloadUrl: "https://aka.ms/vs/17/release/vs_BuildTools.exe");

    public static SpeedTestServerDefinition Tele2Sweden { get; } = new(
        "tele2-se",
        SpeedTestProvider.Tele2,
        "http://speedtest.tele2.net",
        DownloadBytes,
        UploadBytes,
        SupportsUpload: true);

    public static SpeedTestServerDefinition LibreSpeedGermany { get; } = new(
        "librespeed-de",
        SpeedTestProvider.LibreSpeed,
        "https://speedtest.wtnet.de",
        DownloadBytes,
        UploadBytes,
        SupportsUpload: true);

    public static SpeedTestServerDefinition LibreSpeedNetherlands { get; } = new(
        "librespeed-nl",
        SpeedTestProvider.LibreSpeed,
        "https://speedtest.serverius.net",
        DownloadBytes,
        UploadBytes,
        SupportsUpload: true);

    public static SpeedTestServerDefinition OvhFrance { get; } = new(
        "ovh-fr",
        SpeedTestProvider.Ovh,
        "https://proof.ovh.net",
        DownloadBytes,
        UploadBytes,
        SupportsUpload: false,
        PingUrl: "https://proof.ovh.net/",
        DownloadUrl: "https://proof.ovh.net/files/20Mb.dat");

    /// <summary>
    /// This order is also the order of the option list that CreateOptions builds.
    /// </summary>
    public static IReadOnlyList<SpeedTestServerDefinition> All { get; } =
    [
        Cloudflare,
        Google,
        Yandex,
        Microsoft,
        Tele2Sweden,
        LibreSpeedGermany,
        LibreSpeedNetherlands,
        OvhFrance,
    ];

    /// <summary>
    /// Matches the id case-insensitively. Null, empty or unknown ids all yield Cloudflare, so
    /// callers always get a definition.
    /// </summary>
    public static SpeedTestServerDefinition Resolve(string? serverId)
    {
        return All.FirstOrDefault(x => x.Id.Equals(serverId, StringComparison.OrdinalIgnoreCase))
            ?? Cloudflare;
    }

    /// <summary>
    /// The switch is case-sensitive, unlike Resolve. An id such as "Google" falls to the default
    /// arm, which resolves it and returns the definition's Id "google" rather than the localized
    /// label. An unknown id returns "cloudflare".
    /// </summary>
    public static string GetLabel(string? serverId)
    {
        return serverId switch
        {
            "cloudflare" => AppCopy.SpeedTest.ServerCloudflare,
            "google" => AppCopy.SpeedTest.ServerGoogle,
            "yandex" => AppCopy.SpeedTest.ServerYandex,
            "microsoft" => AppCopy.SpeedTest.ServerMicrosoft,
            "tele2-se" => AppCopy.SpeedTest.ServerTele2Sweden,
            "librespeed-de" => AppCopy.SpeedTest.ServerLibrespeedGermany,
            "librespeed-nl" => AppCopy.SpeedTest.ServerLibrespeedNetherlands,
            "ovh-fr" => AppCopy.SpeedTest.ServerOvhFrance,
            _ => Resolve(serverId).Id,
        };
    }

    /// <summary>
    /// Every catalog id has its own arm in GetLabel, so each option here pairs an id with its
    /// localized label.
    /// </summary>
    public static IReadOnlyList<SpeedTestServerOption> CreateOptions()
    {
        return All
            .Select(server => new SpeedTestServerOption(server.Id, GetLabel(server.Id)))
            .ToArray();
    }
}

public sealed class SpeedTestService : ISpeedTestService
{
    /// <summary>
    /// One client is reused across runs. CreateClient recycles its pooled connections after ten
    /// minutes rather than holding them indefinitely.
    /// </summary>
    private static readonly HttpClient Http = CreateClient();
    /// <summary>
    /// Number of ping requests sent; only those with a success status are averaged.
    /// </summary>
    private const int PingSamples = 5;

    /// <summary>
    /// Progress runs from 0 to 1 within each phase and restarts at 0 when the next phase begins.
    /// Complete is reported with 1 only after every measured phase has finished without throwing.
    /// </summary>
    public async Task<SpeedTestResult> RunAsync(
        string? serverId,
        IProgress<SpeedTestProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        SpeedTestServerDefinition server = SpeedTestServerCatalog.Resolve(serverId);

        try
        {
            // This provider publishes its endpoints through a probe list, so it skips the URL
            // builders used by the other servers.
            if (server.Provider == SpeedTestProvider.Yandex)
            {
                return await RunYandexAsync(progress, cancellationToken).ConfigureAwait(false);
            }

            progress?.Report(new SpeedTestProgress(SpeedTestPhase.Ping, AppCopy.SpeedTest.MeasuringPing, 0));
            double pingMs = await MeasurePingAsync(server, cancellationToken).ConfigureAwait(false);

            progress?.Report(new SpeedTestProgress(SpeedTestPhase.Download, AppCopy.SpeedTest.MeasuringDownload, 0));
            double downloadMbps = await MeasureDownloadAsync(server, GetDownloadUrl(server), progress, cancellationToken).ConfigureAwait(false);

            // Stays null for servers without upload support, and the result carries it as no
            // upload figure.
            double? uploadMbps = null;
            if (server.SupportsUpload)
            {
                progress?.Report(new SpeedTestProgress(SpeedTestPhase.Upload, AppCopy.SpeedTest.MeasuringUpload, 0));
                uploadMbps = await MeasureUploadAsync(server, progress, cancellationToken).ConfigureAwait(false);
            }

            progress?.Report(new SpeedTestProgress(SpeedTestPhase.Complete, AppCopy.SpeedTest.Complete, 1));

            return new SpeedTestResult(
                pingMs,
                downloadMbps,
                uploadMbps,
                Success: true);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown rather than turned into a failed result, so the caller
            // receives the cancellation instead of an error result.
            throw;
        }
        catch (Exception ex)
        {
            // Any other error yields Success false with all three figures null. That covers HTTP
            // status failures and the InvalidOperationException thrown when no ping succeeds or no
            // bytes are read.
            return new SpeedTestResult(null, null, null, Success: false, ex.Message);
        }
    }

    private static async Task<SpeedTestResult> RunYandexAsync(
        IProgress<SpeedTestProgress>? progress,
        CancellationToken cancellationToken)
    {
        // A failure while fetching or selecting probes propagates to RunAsync's catch like any
        // measurement error.
        YandexSpeedTestProbes probes = await YandexSpeedTestClient.FetchProbesAsync(Http, cancellationToken).ConfigureAwait(false);
        YandexSpeedTestProbe latencyProbe = YandexSpeedTestClient.SelectLatencyProbe(probes);
        YandexSpeedTestProbe downloadProbe = YandexSpeedTestClient.SelectDownloadProbe(probes);
        YandexSpeedTestProbe uploadProbe = YandexSpeedTestClient.SelectUploadProbe(probes);

        progress?.Report(new SpeedTestProgress(SpeedTestPhase.Ping, AppCopy.SpeedTest.MeasuringPing, 0));
        double pingMs = await MeasurePingAsync(latencyProbe.Url, cancellationToken, useYandexHeaders: true).ConfigureAwait(false);

        progress?.Report(new SpeedTestProgress(SpeedTestPhase.Download, AppCopy.SpeedTest.MeasuringDownload, 0));
        double downloadMbps = await MeasureDownloadAsync(
            SpeedTestServerCatalog.Yandex,
            downloadProbe.Url,
            progress,
            cancellationToken,
            useYandexHeaders: true).ConfigureAwait(false);

        progress?.Report(new SpeedTestProgress(SpeedTestPhase.Upload, AppCopy.SpeedTest.MeasuringUpload, 0));
        // Uses the probe's advertised size when it is positive, otherwise the catalog default of
        // 5,000,000 bytes. For example, a Size of null or 0 falls back to the default. Upload
        // always runs on this path.
        int uploadBytes = uploadProbe.Size is > 0 ? uploadProbe.Size.Value : SpeedTestServerCatalog.Yandex.UploadBytes;
        double uploadMbps = await MeasureUploadToUrlAsync(
            uploadProbe.Url,
            uploadBytes,
            progress,
            cancellationToken,
            useYandexHeaders: true).ConfigureAwait(false);

        progress?.Report(new SpeedTestProgress(SpeedTestPhase.Complete, AppCopy.SpeedTest.Complete, 1));

        return new SpeedTestResult(
            pingMs,
            downloadMbps,
            uploadMbps,
            Success: true);
    }

    private static async Task<double> MeasurePingAsync(SpeedTestServerDefinition server, CancellationToken cancellationToken)
    {
        // Non-probe servers ping the URL from GetPingUrl without the extra request headers.
        return await MeasurePingAsync(GetPingUrl(server), cancellationToken).ConfigureAwait(false);
    }

    private static async Task<double> MeasurePingAsync(
        string url,
        CancellationToken cancellationToken,
        bool useYandexHeaders = false)
    {
        List<double> samples = new(PingSamples);

        for (int i = 0; i < PingSamples; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Each sample is timed from sending until the response headers arrive
            // (ResponseHeadersRead), so body transfer is excluded. Non-success statuses are
            // skipped rather than thrown. For example, three successes of 40, 42 and 44 ms average
            // to 42 ms.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            using HttpRequestMessage request = useYandexHeaders
                ? YandexSpeedTestClient.CreateRequest(HttpMethod.Get, url)
                : new HttpRequestMessage(HttpMethod.Get, url);
            using HttpResponseMessage response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false);
            sw.Stop();

            if (response.IsSuccessStatusCode)
            {
                samples.Add(sw.Elapsed.TotalMilliseconds);
            }

            // Pauses 120 ms between requests; the pause honours cancellation.
            await Task.Delay(120, cancellationToken).ConfigureAwait(false);
        }

        // Ping fails only when all five requests returned a non-success status. The exception then
        // becomes a failed result in RunAsync.
        if (samples.Count == 0)
        {
            throw new InvalidOperationException(AppCopy.SpeedTest.PingFailed);
        }

        return samples.Average();
    }

    private static async Task<double> MeasureDownloadAsync(
        SpeedTestServerDefinition server,
        string url,
        IProgress<SpeedTestProgress>? progress,
        CancellationToken cancellationToken,
        bool useYandexHeaders = false)
    {
        // The stopwatch starts before the request is sent, so the measured time includes
        // connection setup and time to first byte as well as the body transfer.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        long totalRead = 0;

        using HttpRequestMessage request = useYandexHeaders
            ? YandexSpeedTestClient.CreateRequest(HttpMethod.Get, url)
            : new HttpRequestMessage(HttpMethod.Get, url);
        using HttpResponseMessage response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        await using Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        byte[] buffer = new byte[128 * 1024];

        // Reads until DownloadBytes have arrived or the stream ends, whichever comes first, so a
        // shorter body yields fewer bytes over its elapsed time. Each read is clamped so the total
        // never exceeds the cap. For example, after 19,950,000 bytes the next read asks for only
        // 50,000 bytes rather than 131,072.
        while (totalRead < server.DownloadBytes)
        {
            long remaining = server.DownloadBytes - totalRead;
            int toRead = (int)Math.Min(buffer.Length, remaining);
            int read = await stream.ReadAsync(buffer.AsMemory(0, toRead), cancellationToken).ConfigureAwait(false);
            if (read <= 0)
            {
                break;
            }

            totalRead += read;
            // The fraction is bytes read over the cap, so it reaches 1 only if the full cap
            // arrives.
            progress?.Report(new SpeedTestProgress(
                SpeedTestPhase.Download,
                AppCopy.SpeedTest.MeasuringDownload,
                Math.Min(1d, totalRead / (double)server.DownloadBytes)));
        }

        sw.Stop();
        // An empty body counts as a failure rather than as a speed of zero.
        if (totalRead <= 0 || sw.Elapsed.TotalSeconds <= 0)
        {
            throw new InvalidOperationException(AppCopy.SpeedTest.DownloadFailed);
        }

        return ToMbps(totalRead, sw.Elapsed.TotalSeconds);
    }

    private static async Task<double> MeasureUploadAsync(
        SpeedTestServerDefinition server,
        IProgress<SpeedTestProgress>? progress,
        CancellationToken cancellationToken)
    {
        // Only the Tele2 provider's upload carries an explicit octet-stream content type; the
        // other providers send none.
        return await MeasureUploadToUrlAsync(
            GetUploadUrl(server),
            server.UploadBytes,
            progress,
            cancellationToken,
            contentType: server.Provider == SpeedTestProvider.Tele2 ? "application/octet-stream" : null).ConfigureAwait(false);
    }

    private static async Task<double> MeasureUploadToUrlAsync(
        string url,
        int uploadBytes,
        IProgress<SpeedTestProgress>? progress,
        CancellationToken cancellationToken,
        bool useYandexHeaders = false,
        string? contentType = null)
    {
        // The payload is that many zero bytes, allocated fresh for each upload.
        byte[] payload = new byte[uploadBytes];
        // ProgressStreamContent calls this after each chunk it writes, and it reports the
        // cumulative bytes written as a fraction of the payload size.
        using var content = new ProgressStreamContent(payload, uploaded =>
        {
            progress?.Report(new SpeedTestProgress(
                SpeedTestPhase.Upload,
                AppCopy.SpeedTest.MeasuringUpload,
                Math.Min(1d, uploaded / (double)uploadBytes)));
        });
        if (!string.IsNullOrWhiteSpace(contentType))
        {
            content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        }

        // SendAsync without a completion option waits for the full response, so the timing covers
        // sending the body and reading the whole reply.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        using HttpRequestMessage request = useYandexHeaders
            ? YandexSpeedTestClient.CreateRequest(HttpMethod.Post, url)
            : new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
        // Requests built by CreateRequest get their body here, while plain requests already
        // received it in the initializer above.
        if (useYandexHeaders)
        {
            request.Content = content;
        }
        using HttpResponseMessage response = await Http.SendAsync(request, cancellationToken)
            .ConfigureAwait(false);
        sw.Stop();
        // A non-success status throws after timing has stopped, and RunAsync turns it into a
        // failed result.
        response.EnsureSuccessStatusCode();

        if (sw.Elapsed.TotalSeconds <= 0)
        {
            throw new InvalidOperationException(AppCopy.SpeedTest.UploadFailed);
        }

        // Speed is computed from the full payload size, not from the count last reported to the
        // progress callback.
        return ToMbps(uploadBytes, sw.Elapsed.TotalSeconds);
    }

    /// <summary>
    /// An explicit PingUrl takes precedence. Otherwise the path comes from the provider, and
    /// providers without a rule ping the base URL itself.
    /// </summary>
    private static string GetPingUrl(SpeedTestServerDefinition server)
    {
        if (!string.IsNullOrWhiteSpace(server.PingUrl))
        {
            return server.PingUrl;
        }

        return server.Provider switch
        {
            SpeedTestProvider.Cloudflare => $"{server.BaseUrl.TrimEnd('/')}/cdn-cgi/trace",
            SpeedTestProvider.LibreSpeed => $"{server.BaseUrl.TrimEnd('/')}/empty.php",
            SpeedTestProvider.Tele2 => $"{server.BaseUrl.TrimEnd('/')}/1MB.zip",
            _ => server.BaseUrl,
        };
    }

    /// <summary>
    /// The Cloudflare URL asks for exactly DownloadBytes. The LibreSpeed chunk count is
    /// DownloadBytes / 1,000,000 with integer division, so 20,000,000 becomes cksize=20.
    /// </summary>
    private static string GetDownloadUrl(SpeedTestServerDefinition server)
    {
        if (!string.IsNullOrWhiteSpace(server.DownloadUrl))
        {
            return server.DownloadUrl;
        }

        return server.Provider switch
        {
            SpeedTestProvider.Cloudflare => $"{server.BaseUrl.TrimEnd('/')}/__down?bytes={server.DownloadBytes}",
            SpeedTestProvider.LibreSpeed => $"{server.BaseUrl.TrimEnd('/')}/garbage.php?cksize={server.DownloadBytes / 1_000_000}",
            SpeedTestProvider.Tele2 => $"{server.BaseUrl.TrimEnd('/')}/20MB.zip",
            _ => server.BaseUrl,
        };
    }

    /// <summary>
    /// Providers without an upload route throw, using the same message as any other upload failure.
    /// </summary>
    private static string GetUploadUrl(SpeedTestServerDefinition server)
    {
        if (!string.IsNullOrWhiteSpace(server.UploadUrl))
        {
            return server.UploadUrl;
        }

        return server.Provider switch
        {
            SpeedTestProvider.Cloudflare => $"{server.BaseUrl.TrimEnd('/')}/__up",
            SpeedTestProvider.LibreSpeed => $"{server.BaseUrl.TrimEnd('/')}/empty.php",
            SpeedTestProvider.Tele2 => $"{server.BaseUrl.TrimEnd('/')}/upload.php",
            _ => throw new InvalidOperationException(AppCopy.SpeedTest.UploadFailed),
        };
    }

    /// <summary>
    /// Decimal megabits per second. For example, 20,000,000 bytes in 4 s gives 160,000,000 bits / 4
    /// / 1,000,000 = 40 Mbps.
    /// </summary>
    private static double ToMbps(long bytes, double seconds) => (bytes * 8d) / seconds / 1_000_000d;

    /// <summary>
    /// Decompression is off, so the stream yields the bytes as transferred and the count matches
    /// what the server sent. The three-minute timeout bounds each SendAsync call.
    /// </summary>
    private static HttpClient CreateClient()
    {
        var handler = new SocketsHttpHandler
        {
            AutomaticDecompression = DecompressionMethods.None,
            PooledConnectionLifetime = TimeSpan.FromMinutes(10),
        };

        return new HttpClient(handler)
        {
            Timeout = TimeSpan.FromMinutes(3),
        };
    }

    /// <summary>
    /// Sends a fixed byte array in 128 KiB chunks, reporting the cumulative byte count after each
    /// write. TryComputeLength gives the exact length up front, so the request carries a
    /// Content-Length header rather than chunked encoding. For example, 5,000,000 bytes go out as
    /// 38 full chunks (4,980,736 bytes) and a final chunk of 19,264 bytes.
    /// </summary>
    private sealed class ProgressStreamContent : HttpContent
    {
        private readonly byte[] _payload;
        private readonly Action<long> _onProgress;

        public ProgressStreamContent(byte[] payload, Action<long> onProgress)
        {
            _payload = payload;
            _onProgress = onProgress;
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context)
        {
            long sent = 0;
            const int BufferSize = 128 * 1024;

            while (sent < _payload.Length)
            {
                // The (int) casts cannot overflow, because sent never exceeds _payload.Length,
                // which is an int.
                int toWrite = Math.Min(BufferSize, _payload.Length - (int)sent);
                await stream.WriteAsync(_payload.AsMemory((int)sent, toWrite)).ConfigureAwait(false);
                sent += toWrite;
                _onProgress(sent);
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            length = _payload.Length;
            return true;
        }
    }
}
