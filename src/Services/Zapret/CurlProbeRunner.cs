using System.Diagnostics;
using Detour.Models.Zapret;
using Detour.Services.App;

namespace Detour.Services.Zapret;

/// <summary>
/// HEAD probes through curl.exe, one per protocol variant below, since DPI often blocks one
/// handshake and lets another through. Any HTTP answer counts as Ok (the site was reached, whatever
/// its status code); otherwise curl's exit code tells a timeout from a failure.
/// </summary>
public static class CurlProbeRunner
{
    private static readonly (string Label, string Flags)[] Variants =
    [
        ("HTTP1.1", "--http1.1"),
        ("TLS1.2", "--tlsv1.2 --tls-max 1.2"),
        ("TLS1.3", "--tlsv1.3 --tls-max 1.3"),
    ];

    /// <summary>
    /// With stopOnFirstOk the remaining variants are skipped after the first Ok. retryOnTimeout is
    /// how many more times a timed-out variant is tried.
    /// </summary>
    public static async Task<IReadOnlyList<CurlProbeResult>> RunHeadProbesAsync(
        string url,
        int timeoutSeconds,
        CancellationToken cancellationToken,
        bool stopOnFirstOk = false,
        int? retryOnTimeout = null)
    {
        // Missing curl is left to Process.Start, whose error names the file.
        var curl = CurlAvailabilityService.FindCurlPath() ?? "curl.exe";
        var results = new List<CurlProbeResult>();
        foreach (var (label, flags) in Variants)
        {
            var arguments = $"-I -s {flags} --max-time {timeoutSeconds} \"{url}\"";
            var status = await RunOnceAsync(curl, arguments, cancellationToken);
            for (var retry = 0; status == CurlProbeStatus.Timeout && retry < (retryOnTimeout ?? 0); retry++)
                status = await RunOnceAsync(curl, arguments, cancellationToken);

            results.Add(new CurlProbeResult(label, status));
            if (stopOnFirstOk && status == CurlProbeStatus.Ok)
                break;
        }

        return results;
    }

    private static async Task<CurlProbeStatus> RunOnceAsync(string curl, string arguments, CancellationToken cancellationToken)
    {
        using var process = Process.Start(new ProcessStartInfo(curl, arguments)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
        })!;
        try
        {
            // The headers are not needed, but they are read so curl never blocks on a full pipe.
            await Task.WhenAll(process.StandardOutput.ReadToEndAsync(cancellationToken), process.WaitForExitAsync(cancellationToken));
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            throw;
        }

        // 1, 2 and 4: this curl build lacks the protocol or option; 28: --max-time ran out; any other
        // code (no DNS, refused, reset, TLS failure, empty reply) is a failure.
        return process.ExitCode switch
        {
            0 => CurlProbeStatus.Ok,
            28 => CurlProbeStatus.Timeout,
            1 or 2 or 4 => CurlProbeStatus.Unsupported,
            _ => CurlProbeStatus.Failed,
        };
    }
}
