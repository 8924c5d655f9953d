using Detour.Models;
using Detour.Services.App;
using Detour.Stubs.CheckTargets;
using Detour.Tests.TestSupport;

namespace Detour.Tests.Checks;

public sealed class SpeedTestTests
{
    [Fact]
    public async Task MeasuresPingDownloadAndUploadAgainstTheCatalogServer()
    {
        // The catalog names the real host; only the hosts entry that .ci/run adds keeps this on
        // loopback, so the test refuses to run without it.
        Assert.True(
            File.ReadLines("/etc/hosts").Any(line => line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries) is ["127.0.0.1", .. var names]
                                                     && names.Contains(SpeedTestServerStub.HostName)),
            $"/etc/hosts must point {SpeedTestServerStub.HostName} at 127.0.0.1 (.ci/run adds it).");
        // A proxy from the environment would resolve the host itself, past the hosts entry.
        Assert.Null(HttpClient.DefaultProxy.GetProxy(new Uri($"https://{SpeedTestServerStub.HostName}/")));
        await using var server = await SpeedTestServerStub.StartAsync(LoopbackCertificate.Create(SpeedTestServerStub.HostName));
        var phases = new List<SpeedTestPhase>();

        var result = await new SpeedTestService().RunAsync("cloudflare", new SyncProgress<SpeedTestProgress>(p => phases.Add(p.Phase)));

        Assert.True(result.Success, result.ErrorMessage);
        Assert.True(result is { PingMs: > 0, DownloadMbps: > 0, UploadMbps: > 0 });
        Assert.Equal(5_000_000, server.BytesUploaded);
        Assert.Equal([SpeedTestPhase.Ping, SpeedTestPhase.Download, SpeedTestPhase.Upload, SpeedTestPhase.Complete], phases.Distinct());
    }
}
