// Stand-in for the GitHub addresses the zapret remote sync uses (not GitHub itself), for tests on
// loopback. One plain-http address serves both hosts' paths, as DETOUR_GITHUB_URL expects:
//   GET /repos/{owner}/{repo}/commits/{branch}        head commit: { sha, commit: { tree: { sha } } }
//   GET /repos/{owner}/{repo}/git/trees/{sha}         recursive listing of the files (blobs only)
//   GET /{owner}/{repo}/{commit sha}/{path}           a raw file
// Every repository and branch is the folder RepositoryFolder, which the test writes. Ids are SHA-1
// hashes of its contents (blob ids as git computes them), so each change to it is a new head commit.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Detour.Stubs.GitHub;

public sealed class GitHubStub : IAsyncDisposable
{
    private readonly WebApplication _app;

    private GitHubStub(string repositoryFolder)
    {
        RepositoryFolder = Directory.CreateDirectory(repositoryFolder).FullName;

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0));
        _app = builder.Build();

        _app.MapGet("/repos/{owner}/{repo}/commits/{branch}", () =>
        {
            var (commit, tree, _) = Snapshot();
            return Results.Json(new { sha = commit, commit = new { tree = new { sha = tree } } });
        });
        _app.MapGet("/repos/{owner}/{repo}/git/trees/{sha}", (string sha) =>
        {
            var (commit, tree, blobs) = Snapshot();
            if (sha != tree && sha != commit)
                return Results.NotFound(new { message = "Not Found" });

            var entries = blobs.Select(b => new { path = b.Path, mode = "100644", type = "blob", sha = b.Sha, size = b.Size });
            return Results.Json(new { sha = tree, tree = entries, truncated = false });
        });
        _app.MapGet("/{owner}/{repo}/{sha}/{**path}", (string sha, string path) =>
        {
            var file = Path.Combine(RepositoryFolder, path);
            return sha == Snapshot().Commit && File.Exists(file)
                ? Results.Bytes(File.ReadAllBytes(file), "text/plain; charset=utf-8")
                : Results.NotFound();
        });
    }

    public string RepositoryFolder { get; }

    /// <summary>The address to put into DETOUR_GITHUB_URL.</summary>
    public string Url { get; private set; } = string.Empty;

    public static async Task<GitHubStub> StartAsync(string repositoryFolder)
    {
        var stub = new GitHubStub(repositoryFolder);
        await stub._app.StartAsync();
        stub.Url = stub._app.Services.GetRequiredService<IServer>()
            .Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return stub;
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();

    private (string Commit, string Tree, List<(string Path, string Sha, long Size)> Blobs) Snapshot()
    {
        var blobs = Directory.EnumerateFiles(RepositoryFolder, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(RepositoryFolder, f).Replace('\\', '/'))
            .Order(StringComparer.Ordinal)
            .Select(p =>
            {
                var content = File.ReadAllBytes(Path.Combine(RepositoryFolder, p));
                return (p, Sha1([.. Encoding.ASCII.GetBytes($"blob {content.Length}\0"), .. content]), (long)content.Length);
            })
            .ToList();
        var tree = Sha1(Encoding.UTF8.GetBytes(string.Join('\n', blobs.Select(b => $"{b.Item1} {b.Item2}"))));
        return (Sha1(Encoding.ASCII.GetBytes("commit " + tree)), tree, blobs);
    }

    private static string Sha1(byte[] data) => Convert.ToHexStringLower(SHA1.HashData(data));
}
