// Stand-in for Detour's licence and update server (not the real service), for tests on loopback.
// It has issued no codes and holds no admin key, so activation is always refused, the status is
// never active and every admin call (code generation included) gets 401. Install registrations are
// recorded in memory, the revocation list is the file at RevocationListPath, and update manifests
// and packages are served from UpdatesFolder. Paths follow ServerConstants.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace Detour.Stubs.LicenseServer;

public sealed record InstallRecord(string MachineId, string Hostname, string IpAddress, DateTime LastSeenUtc, int InstallCount);

public sealed class LicenseServerStub : IAsyncDisposable
{
    private readonly WebApplication _app;
    private readonly ConcurrentDictionary<string, InstallRecord> _installs = new(StringComparer.OrdinalIgnoreCase);

    private LicenseServerStub(X509Certificate2 certificate, string dataFolder)
    {
        RevocationListPath = Path.Combine(dataFolder, "revocations.json");
        UpdatesFolder = Directory.CreateDirectory(Path.Combine(dataFolder, "updates")).FullName;

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0, o => o.UseHttps(certificate)));
        _app = builder.Build();

        _app.MapPost("/license/register", (Machine body, HttpContext context) =>
        {
            _installs.AddOrUpdate(
                body.machine_id,
                id => new InstallRecord(id, body.hostname ?? "", context.Connection.RemoteIpAddress?.ToString() ?? "", DateTime.UtcNow, 1),
                (_, old) => old with { Hostname = body.hostname ?? "", LastSeenUtc = DateTime.UtcNow, InstallCount = old.InstallCount + 1 });
            return Results.Ok();
        });
        // No code was ever issued here, so none can be found.
        _app.MapPost("/license/activate", () =>
            Results.Json(new { success = false, message = "Code not found.", isLifetime = false, expiresAtUtc = (DateTime?)null }));
        _app.MapPost("/license/status", (Machine body) =>
            Results.Json(new { active = false, revoked = ReadRevokedIds().Contains(body.machine_id, StringComparer.OrdinalIgnoreCase), isLifetime = false, expiresAtUtc = (DateTime?)null, message = "" }));
        _app.MapGet("/license/revocations", () => Results.Text(
            File.Exists(RevocationListPath) ? File.ReadAllText(RevocationListPath) : """{"revokedMachineIds":[]}""",
            "application/json"));
        _app.Map("/admin/{**rest}", () => Results.Unauthorized());
        _app.UseStaticFiles(new StaticFileOptions
        {
            RequestPath = "/updates",
            FileProvider = new PhysicalFileProvider(UpdatesFolder),
            ServeUnknownFileTypes = true,
        });
    }

    /// <summary>https://127.0.0.1:port, without a trailing slash.</summary>
    public string BaseUrl { get; private set; } = "";

    /// <summary>JSON {"revokedMachineIds": [...]}; no file means nothing is revoked.</summary>
    public string RevocationListPath { get; }

    public string UpdatesFolder { get; }

    public IReadOnlyDictionary<string, InstallRecord> Installs => _installs;

    public static async Task<LicenseServerStub> StartAsync(X509Certificate2 certificate, string dataFolder)
    {
        var server = new LicenseServerStub(certificate, dataFolder);
        await server._app.StartAsync();
        var address = server._app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        server.BaseUrl = address.TrimEnd('/');
        return server;
    }

    public ValueTask DisposeAsync() => _app.DisposeAsync();

    private string[] ReadRevokedIds()
    {
        if (!File.Exists(RevocationListPath))
            return [];
        using var document = JsonDocument.Parse(File.ReadAllText(RevocationListPath));
        return document.RootElement.GetProperty("revokedMachineIds").EnumerateArray().Select(e => e.GetString() ?? "").ToArray();
    }

    private sealed record Machine(string machine_id, string? hostname);
}
