/*
 * Checks whether web targets are reachable, using HEAD probes run through CurlProbeRunner or ICMP
 * ping for ping-only targets, and tallies the outcomes. Scored runs send targets through
 * TestTargetAsync under a semaphore that lets at most eight run at once, then turn each target's
 * probe statuses into counts and per-target detail rows. Quick and health checks use fixed
 * name/URL lists, and an item passes when any of its probes reports Ok. In fast mode the first
 * target acts as a gate: the others are tested only after it gets an HTTP Ok.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public sealed class ZapretConnectivityService : IZapretConnectivityService
{
    /// <summary>
    /// Per-probe curl timeout in seconds for normal runs; fast mode uses the shorter value on the
    /// next line instead.
    /// </summary>
    private const int CurlTimeoutSeconds = 5;
    private const int FastCurlTimeoutSeconds = 2;
    /// <summary>
    /// Cap on concurrent target probes; each run creates its own semaphore with this count, so
    /// separate runs do not share the limit.
    /// </summary>
    private const int MaxParallel = 8;

    private static readonly (string Name, string Url)[] QuickCheckTargets =
    [
        ("Discord", "https://discord.com"),
        ("YouTube", "https://www.youtube.com"),
        ("Telegram", "https://web.telegram.org"),
        ("Twitch", "https://www.twitch.tv"),
        ("GitHub", "https://github.com"),
    ];

    private static readonly (string Name, string Url)[] HealthCheckTargets =
    [
        ("Discord", "https://discord.com"),
        ("Telegram", "https://web.telegram.org"),
    ];

    /// <summary>
    /// Built once in declaration order and wrapped read-only, so every caller gets the same list
    /// and cannot change it.
    /// </summary>
    private static readonly IReadOnlyList<string> QuickCheckNames = Array.AsReadOnly(QuickCheckTargets.Select(static t => t.Name).ToArray());

    public IReadOnlyList<string> GetQuickCheckNames() => QuickCheckNames;

    public IReadOnlyList<ConnectivityTarget> GetTargets() => ZapretConnectivityCatalog.StandardTargets;

    public async Task<ConnectivitySummary> RunTestsAsync(CancellationToken cancellationToken = default)
    {
        var scored = await RunScoredStandardTestsAsync(cancellationToken);
        var successCount = scored.Details.Count(static detail => detail.IsSuccess);
        // All-passed needs every detail to succeed and at least one detail, so an empty run
        // reports false instead of a vacuous true; for example, 3 of 4 passing gives false with
        // counts 3 and 4.
        return new ConnectivitySummary(successCount == scored.Details.Count && scored.Details.Count > 0, successCount, scored.Details.Count, scored.Details);
    }

    public Task<ScoredConnectivityResult> RunScoredStandardTestsAsync(CancellationToken cancellationToken = default) =>
        RunScoredTestsAsync(ZapretConnectivityCatalog.StandardTargets, fastMode: false, cancellationToken);

    public async Task<ScoredConnectivityResult> RunScoredTestsAsync(
        IReadOnlyList<ConnectivityTarget> targets,
        bool fastMode = false,
        CancellationToken cancellationToken = default)
    {
        // No targets means all-zero counts and no probes started.
        if (targets.Count == 0)
        {
            return new ScoredConnectivityResult(0, 0, 0, 0, 0, Array.Empty<ConnectivityTestResult>());
        }

        TargetProbeAggregate[] results;
        if (fastMode && targets.Count > 1)
        {
            // The first target runs alone, so it needs no gate.
            var primary = await TestTargetAsync(targets[0], gate: null, fastMode, cancellationToken);
            // A failed first target, or one that is ping-only, ends the run, and the result then
            // covers only that one target.
            if (!IsHttpSuccess(primary))
            {
                results = [primary];
            }
            else
            {
                using var gate = new SemaphoreSlim(MaxParallel);
                // Task.WhenAll keeps input order, so the results line up with the order of the
                // targets.
                var rest = await Task.WhenAll(targets.Skip(1).Select(target => TestTargetAsync(target, gate, fastMode, cancellationToken)));
                results = [primary, .. rest];
            }
        }
        else
        {
            using var gate = new SemaphoreSlim(MaxParallel);
            results = await Task.WhenAll(targets.Select(target => TestTargetAsync(target, gate, fastMode, cancellationToken)));
        }

        var successCount = 0;
        var failCount = 0;
        var notSupportedCount = 0;
        var pingSuccessCount = 0;
        var pingFailCount = 0;
        var details = new List<ConnectivityTestResult>();

        foreach (var result in results)
        {
            // Ping targets go into their own success and failure tallies and never touch the HTTP
            // probe counts.
            if (result.IsPing)
            {
                if (result.PingSuccess)
                {
                    pingSuccessCount++;
                }
                else
                {
                    pingFailCount++;
                }

                details.Add(new ConnectivityTestResult(result.Name, result.PingSuccess, result.PingMessage, null, result.PingMs));
                continue;
            }

            // Counting is per probe, not per target: a target with one Ok probe and one failed
            // probe adds one success and one failure.
            foreach (var probe in result.Probes)
            {
                switch (probe.Status)
                {
                    case CurlProbeStatus.Ok:
                        successCount++;
                        break;
                    case CurlProbeStatus.Unsupported:
                        notSupportedCount++;
                        break;
                    // Any status other than Ok or Unsupported counts as a failure.
                    default:
                        failCount++;
                        break;
                }
            }

            // A target row passes if any of its probes is Ok, and its message lists every probe as
            // "label:Status", joined by commas.
            details.Add(new ConnectivityTestResult(
                result.Name,
                result.Probes.Any(static p => p.Status == CurlProbeStatus.Ok),
                string.Join(", ", result.Probes.Select(static p => $"{p.Label}:{p.Status}")),
                null,
                result.ElapsedMs));
        }

        return new ScoredConnectivityResult(successCount, failCount, notSupportedCount, pingSuccessCount, pingFailCount, details);
    }

    public Task<QuickConnectivityResult> RunQuickCheckAsync(CancellationToken cancellationToken = default) =>
        RunNamedCheckAsync(QuickCheckTargets, stopOnFirstOk: true, cancellationToken);

    public Task<QuickConnectivityResult> RunHealthCheckAsync(CancellationToken cancellationToken = default) =>
        RunNamedCheckAsync(HealthCheckTargets, stopOnFirstOk: true, cancellationToken);

    private static async Task<QuickConnectivityResult> RunNamedCheckAsync(
        (string Name, string Url)[] targets,
        bool stopOnFirstOk,
        CancellationToken cancellationToken)
    {
        using var gate = new SemaphoreSlim(MaxParallel);
        var tasks = targets.Select(async target =>
        {
            await gate.WaitAsync(cancellationToken);
            try
            {
                var sw = Stopwatch.StartNew();
                // The timeout here is the literal 2 seconds and does not depend on the fast-mode
                // constant.
                var probes = await CurlProbeRunner.RunHeadProbesAsync(target.Url, timeoutSeconds: 2, cancellationToken, stopOnFirstOk);
                sw.Stop();
                var ok = probes.Any(static p => p.Status == CurlProbeStatus.Ok);
                // On success the message is the elapsed time, which covers every probe run up to
                // the first Ok; on failure it is the probe summary and the latency is null.
                var message = ok ? FormatLatencyMessage(sw.ElapsedMilliseconds) : FormatProbeSummary(probes);
                long? latencyMs = ok ? sw.ElapsedMilliseconds : null;
                return new QuickConnectivityItem(target.Name, ok, message, latencyMs);
            }
            finally
            {
                gate.Release();
            }
        });

        var items = await Task.WhenAll(tasks);
        return new QuickConnectivityResult(items);
    }

    private static string FormatProbeSummary(IReadOnlyList<CurlProbeResult> probes) =>
        string.Join(", ", probes.Select(static p => $"{p.Label}:{p.Status}"));

    private static string FormatLatencyMessage(long latencyMs) => $"{latencyMs} ms";

    /// <summary>
    /// Ping-only results never count as HTTP success, so a ping target placed first in fast mode
    /// always ends the run early.
    /// </summary>
    private static bool IsHttpSuccess(TargetProbeAggregate result) =>
        !result.IsPing && result.Probes.Any(static p => p.Status == CurlProbeStatus.Ok);

    /// <summary>
    /// For ping targets the ping fields are filled and Probes is empty; for HTTP targets the ping
    /// fields stay false, empty and null.
    /// </summary>
    private sealed record TargetProbeAggregate(
        string Name,
        bool IsPing,
        bool PingSuccess,
        string PingMessage,
        long? PingMs,
        IReadOnlyList<CurlProbeResult> Probes,
        long ElapsedMs);

    private static async Task<TargetProbeAggregate> TestTargetAsync(
        ConnectivityTarget target,
        SemaphoreSlim? gate,
        bool fastMode,
        CancellationToken cancellationToken)
    {
        // A null gate means the caller is already running this target alone.
        if (gate is not null)
        {
            await gate.WaitAsync(cancellationToken);
        }

        try
        {
            var stopwatch = Stopwatch.StartNew();
            // Only the curl branch uses this timeout; ping uses its own fixed timeout.
            var curlTimeout = fastMode ? FastCurlTimeoutSeconds : CurlTimeoutSeconds;

            if (target.PingOnly)
            {
                var (pingSuccess, pingMessage, pingMs) = await PingTargetAsync(target.Url, fastMode, cancellationToken);
                stopwatch.Stop();
                return new TargetProbeAggregate(target.Name, true, pingSuccess, pingMessage, pingMs, Array.Empty<CurlProbeResult>(), stopwatch.ElapsedMilliseconds);
            }

            // Fast mode stops at the first Ok probe and retries once after a timeout; normal mode
            // runs all probes with no retry count given.
            var probes = await CurlProbeRunner.RunHeadProbesAsync(target.Url, curlTimeout, cancellationToken, stopOnFirstOk: fastMode, retryOnTimeout: fastMode ? 1 : null);
            stopwatch.Stop();
            return new TargetProbeAggregate(target.Name, false, false, string.Empty, null, probes, stopwatch.ElapsedMilliseconds);
        }
        finally
        {
            // Released in finally so a throwing or cancelled probe still frees its slot; if
            // WaitAsync itself throws, the try block is never entered and nothing is released.
            gate?.Release();
        }
    }

    /// <summary>
    /// The target's Url is passed straight to Ping as the host.
    /// </summary>
    private static async Task<(bool Success, string Message, long? PingMs)> PingTargetAsync(string host, bool fastMode, CancellationToken cancellationToken)
    {
        try
        {
            using var ping = new Ping();
            var replies = new List<long>();
            var attempts = fastMode ? 1 : 3;
            for (var i = 0; i < attempts; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var reply = await ping.SendPingAsync(host, timeout: 3000);
                // Any non-success reply ends the check as "Timeout", whatever its actual status,
                // and earlier replies are discarded.
                if (reply.Status != IPStatus.Success)
                {
                    return (false, "Timeout", null);
                }

                replies.Add(reply.RoundtripTime);
            }

            // The average is truncated; for example, replies of 10, 11 and 13 ms give 11.33,
            // reported as 11 ms.
            var average = (long)replies.Average();
            return (true, $"{average} ms", average);
        }
        catch (Exception ex)
        {
            return (false, ex.Message, null);
        }
    }
}
