using Detour.Models.Zapret;
using Detour.Services.Zapret;
using Detour.Stubs.CheckTargets;

namespace Detour.Tests.Checks;

public sealed class ConnectivityTests
{
    [Fact]
    public async Task ScoresTargetsThatAnswerAndOnesThatDoNotThroughCurl()
    {
        using var rig = new ChecksRig();
        await using var targets = await ProbeTargets.StartAsync();
        // Curl has to be found first; its status message explains any failure.
        Assert.True(rig.Curl.IsAvailable, rig.Curl.StatusMessage);

        var score = await rig.Connectivity.RunScoredTestsAsync(
            [new ConnectivityTarget("Up", targets.AnsweringUrl), new ConnectivityTarget("Reset", targets.RefusedUrl)]);

        // Every probe variant runs: all answer on one target, all fail on the other.
        Assert.Equal((3, 3), (score.HttpOkCount, score.HttpErrorCount));
        Assert.Equal([true, false], score.Details.Select(d => d.IsSuccess));
        // A failed target's message lists every variant with its outcome.
        Assert.Equal("HTTP1.1:Failed, TLS1.2:Failed, TLS1.3:Failed", score.Details[1].Message);

        // Fast mode: a first target that fails ends the run before the others.
        var gated = await rig.Connectivity.RunScoredTestsAsync(
            [new ConnectivityTarget("Reset", targets.RefusedUrl), new ConnectivityTarget("Up", targets.AnsweringUrl)], fastMode: true);
        Assert.Equal("Reset", Assert.Single(gated.Details).Name);

        // With stopOnFirstOk the runner returns once HTTP1.1 succeeds, so the other variants never
        // run.
        var first = await CurlProbeRunner.RunHeadProbesAsync(targets.AnsweringUrl, 2, CancellationToken.None, stopOnFirstOk: true);
        Assert.Equal(new CurlProbeResult("HTTP1.1", CurlProbeStatus.Ok), Assert.Single(first));
    }

    [Fact]
    public async Task ASiteThatNeverAnswersTimesOut()
    {
        using var rig = new ChecksRig();
        await using var targets = await ProbeTargets.StartAsync();

        var probes = await CurlProbeRunner.RunHeadProbesAsync(targets.SilentUrl, 1, CancellationToken.None);

        // Against a target that never replies, all three variants run and each one times out.
        Assert.Equal(3, probes.Count);
        Assert.All(probes, p => Assert.Equal(CurlProbeStatus.Timeout, p.Status));
    }
}
