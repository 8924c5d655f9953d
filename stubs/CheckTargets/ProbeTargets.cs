// Stand-ins for the sites the connectivity checks probe, on loopback: one answers every request
// (a reachable site), one takes connections and never answers (a site whose traffic is dropped),
// and a closed port refuses (a site whose connections are reset).
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Detour.Stubs.CheckTargets;

public sealed class ProbeTargets : IAsyncDisposable
{
    private readonly WebApplication _site;
    private readonly TcpListener _silent = new(IPAddress.Loopback, 0);
    private readonly List<TcpClient> _held = [];

    private ProbeTargets(WebApplication site) => _site = site;

    public string AnsweringUrl { get; private set; } = "";
    public string SilentUrl { get; private set; } = "";
    public string RefusedUrl { get; private set; } = "";

    public static async Task<ProbeTargets> StartAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0));
        var site = builder.Build();
        site.Run(context => context.Response.WriteAsync("ok"));
        await site.StartAsync();

        var targets = new ProbeTargets(site);
        targets.AnsweringUrl = site.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First() + "/";
        targets._silent.Start();
        targets.SilentUrl = $"http://127.0.0.1:{((IPEndPoint)targets._silent.LocalEndpoint).Port}/";
        _ = targets.HoldConnectionsAsync();

        // A port that was free a moment ago and has nothing listening now.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        targets.RefusedUrl = $"http://127.0.0.1:{((IPEndPoint)closed.LocalEndpoint).Port}/";
        closed.Stop();
        return targets;
    }

    private async Task HoldConnectionsAsync()
    {
        try
        {
            while (true)
                _held.Add(await _silent.AcceptTcpClientAsync());
        }
        catch (ObjectDisposedException)
        {
        }
        catch (SocketException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        _silent.Stop();
        _held.ForEach(client => client.Dispose());
        await _site.DisposeAsync();
    }
}
