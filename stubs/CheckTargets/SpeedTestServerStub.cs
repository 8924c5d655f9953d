// Stand-in for a speed-test server (Cloudflare's endpoints as the program's catalog names them) on
// 127.0.0.1:443 over TLS: /cdn-cgi/trace answers a ping, /__down?bytes=N streams N bytes and /__up
// reads whatever is posted. The host name reaches it through a hosts entry that .ci/run adds.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Detour.Stubs.CheckTargets;

public sealed class SpeedTestServerStub : IAsyncDisposable
{
    public const string HostName = "speed.cloudflare.com";

    private readonly WebApplication _app;

    private SpeedTestServerStub(WebApplication app) => _app = app;

    public long BytesUploaded { get; private set; }

    public static async Task<SpeedTestServerStub> StartAsync(X509Certificate2 certificate)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, o => o.UseHttps(certificate)));
        var app = builder.Build();
        var stub = new SpeedTestServerStub(app);

        app.MapGet("/cdn-cgi/trace", (HttpContext context) => $"h={HostName}\nip={context.Connection.RemoteIpAddress}\nts={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}\n");
        app.MapGet("/__down", async (long bytes, HttpContext context) =>
        {
            context.Response.ContentLength = bytes;
            var chunk = new byte[64 * 1024];
            for (var left = bytes; left > 0; left -= chunk.Length)
                await context.Response.Body.WriteAsync(chunk.AsMemory(0, (int)Math.Min(chunk.Length, left)));
        });
        app.MapPost("/__up", async (HttpContext context) =>
        {
            var buffer = new byte[64 * 1024];
            int read;
            while ((read = await context.Request.Body.ReadAsync(buffer)) > 0)
                stub.BytesUploaded += read;
        });

        await app.StartAsync();
        return stub;
    }

    public ValueTask DisposeAsync() => _app.DisposeAsync();
}
