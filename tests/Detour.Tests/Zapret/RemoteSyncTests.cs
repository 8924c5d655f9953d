/*
 * Runs ZapretRemoteSyncService against a GitHub stub that serves a folder the test writes as the
 * upstream repository. The tests then check what lands in the rig's lists, bin directory and
 * strategy catalog. Each test gets its own rig and stub. InitializeAsync starts the stub, points
 * DETOUR_GITHUB_URL at it and writes three strategy batch files, a service batch file, a readme,
 * two lists and a bin file; DisposeAsync undoes all of this. Tests call WriteUpstream partway
 * through to change upstream between syncs.
 */
using Detour.Models.Zapret;
using Detour.Services.Zapret;
using Detour.Stubs.GitHub;
using Detour.Tests.TestSupport;

namespace Detour.Tests.Zapret;

public sealed class RemoteSyncTests : IAsyncLifetime
{
    /// <summary>
    /// Expected template for "general (FAKE TLS).bat": each " ^" line continuation plus its line
    /// break becomes a single space, and placeholders such as %LISTS% stay unexpanded.
    /// </summary>
    private const string FakeTlsArguments =
        "--wf-tcp=80,443,%GameFilterTCP% --wf-udp=443,%GameFilterUDP% --filter-udp=443 "
        + "--hostlist=\"%LISTS%list-general.txt\" --dpi-desync=fake --dpi-desync-fake-quic=\"%BIN%quic_initial.bin\" --new "
        + "--filter-tcp=443 --hostlist=\"%LISTS%list-general.txt\" --dpi-desync=multisplit --dpi-desync-split-pos=1";

    /// <summary>
    /// A field initializer, so the rig and its data folder exist before InitializeAsync puts the
    /// upstream folder under its ConfigHome.
    /// </summary>
    private readonly BypassRig _rig = new();
    /// <summary>
    /// Captured at construction and restored in DisposeAsync, because the variable is process-wide.
    /// </summary>
    private readonly string? _previousUrl = Environment.GetEnvironmentVariable("DETOUR_GITHUB_URL");
    private GitHubStub _github = null!;
    private ZapretRemoteSyncService _sync = null!;

    public async Task InitializeAsync()
    {
        _github = await GitHubStub.StartAsync(Path.Combine(_rig.Data.ConfigHome, "upstream"));
        // Set before _sync is built, so the sync service reaches this stub.
        Environment.SetEnvironmentVariable("DETOUR_GITHUB_URL", _github.Url);
        WriteUpstream("general (FAKE TLS).bat", Batch(
            "--wf-tcp=80,443,%GameFilterTCP% --wf-udp=443,%GameFilterUDP% ^",
            "--filter-udp=443 --hostlist=\"%LISTS%list-general.txt\" --dpi-desync=fake --dpi-desync-fake-quic=\"%BIN%quic_initial.bin\" --new ^",
            "--filter-tcp=443 --hostlist=\"%LISTS%list-general.txt\" --dpi-desync=multisplit --dpi-desync-split-pos=1"));
        WriteUpstream("discord.bat", Batch("--wf-udp=50000-50100 --filter-udp=50000-50100 --filter-l7=discord,stun --dpi-desync=fake"));
        // Like "general (FAKE TLS)" becoming "general-fake-tls", this non-ASCII name maps to the
        // id "general-мгтс": lower-cased, brackets dropped, spaces turned into hyphens.
        WriteUpstream("general (МГТС).bat", Batch("--wf-tcp=80,443 --filter-tcp=443 --dpi-desync=fake --dpi-desync-fooling=md5sig"));
        // A batch file with no winws line; the first test expects no "service" strategy from it.
        WriteUpstream("service.bat", "@echo off\r\necho Installs the service.\r\n");
        WriteUpstream("README.md", "zapret bundle");
        WriteUpstream("lists/list-general.txt", "discord.com\ndiscord.gg\n");
        WriteUpstream("lists/ipset-all.txt", "162.159.128.0/19\n");
        WriteUpstream("bin/quic_initial.bin", "\u0001\u0002quic");

        // A separate catalog service, but the rig's strategy service, so strategies written by the
        // sync show up through _rig.Strategies.
        _sync = new ZapretRemoteSyncService(_rig.Paths, new StrategyCatalogService(_rig.Paths), _rig.Strategies);
    }

    public async Task DisposeAsync()
    {
        await _github.DisposeAsync();
        Environment.SetEnvironmentVariable("DETOUR_GITHUB_URL", _previousUrl);
        _rig.Dispose();
    }

    [Fact]
    public async Task FirstSyncAddsStrategiesListsAndFakesThatTheStrategyServiceThenLists()
    {
        // Bootstrap first writes the bundled files, so the sync counts the bundled strategy as
        // updated rather than added.
        _rig.Bootstrap.EnsureInitialized();
        Assert.DoesNotContain(_rig.Strategies.GetStrategies(), s => s.Id == "general-fake-tls");

        var result = await new ZapretListsUpdateService(_sync).UpdateListsAsync();

        Assert.False(result.AlreadyUpToDate);
        // The bundled "general-мгтс" follows the upstream file's id, so the sync updates it.
        Assert.Equal((2, 1, 2, 1), (result.StrategiesAdded, result.StrategiesUpdated, result.ListsUpdated, result.BinsUpdated));
        // Six details equal 2 + 1 + 2 + 1, one for each changed file; README.md and service.bat
        // add none.
        Assert.Equal(6, result.Details.Count);
        var strategies = _rig.Strategies.GetStrategies();
        var fakeTls = Assert.Single(strategies, s => s.Id == "general-fake-tls");
        Assert.Equal("general (FAKE TLS)", fakeTls.DisplayName);
        Assert.Equal(FakeTlsArguments, fakeTls.ArgumentsTemplate);
        Assert.Contains(strategies, s => s.Id == "discord");
        // Found by its argument content rather than its id, so the id assertion below actually
        // tests the id mapping.
        var mgts = Assert.Single(strategies, s => s.ArgumentsTemplate.Contains("md5sig"));
        Assert.Equal(("general-мгтс", "--wf-tcp=80,443 --filter-tcp=443 --dpi-desync=fake --dpi-desync-fooling=md5sig"), (mgts.Id, mgts.ArgumentsTemplate));
        Assert.DoesNotContain(strategies, s => s.Id == "service");
        Assert.Equal("discord.com\ndiscord.gg\n", File.ReadAllText(Path.Combine(_rig.Paths.ListsDirectory, "list-general.txt")));
        Assert.True(File.Exists(Path.Combine(_rig.Paths.BinDirectory, "quic_initial.bin")));

        // The next start's bootstrap keeps what the sync wrote.
        new ZapretBootstrapService(_rig.Paths, _rig.ExcludeList).EnsureInitialized();
        Assert.Equal("discord.com\ndiscord.gg\n", File.ReadAllText(Path.Combine(_rig.Paths.ListsDirectory, "list-general.txt")));
        Assert.Contains(new StrategyCatalogService(_rig.Paths).LoadCatalog().Strategies, s => s.Id == "general-fake-tls");
    }

    [Fact]
    public async Task SecondSyncIsUpToDateAndAChangedListIsCountedOnce()
    {
        // First sync from an empty folder; its commit sha is the baseline for the later ones.
        var first = await _sync.SyncFromGitHubAsync();

        var second = await _sync.SyncFromGitHubAsync();
        // With nothing changed upstream, the sha stays the same and no changes are counted.
        Assert.True(second.AlreadyUpToDate);
        Assert.Equal(first.CommitSha, second.CommitSha);
        Assert.Equal(0, second.ChangedCount);

        // After one upstream list changes, the next sync reports a new sha and only that file.
        WriteUpstream("lists/list-general.txt", "discord.com\ndiscord.gg\ndiscord.media\n");
        var third = await _sync.SyncFromGitHubAsync();
        Assert.False(third.AlreadyUpToDate);
        Assert.NotEqual(first.CommitSha, third.CommitSha);
        Assert.Equal(1, third.ChangedCount);
        // Details are repository-relative paths using forward slashes.
        Assert.Equal(["lists/list-general.txt"], third.Details);
    }

    [Fact]
    public async Task ChangedStrategyIsUpdatedInPlace()
    {
        await _sync.SyncFromGitHubAsync();
        // Same file, so same id: the sync counts it as one update and no addition.
        WriteUpstream("discord.bat", Batch("--wf-udp=50000-50100 --filter-udp=50000-50100 --dpi-desync=fake --dpi-desync-repeats=6"));

        var result = await _sync.SyncFromGitHubAsync();

        Assert.Equal((0, 1), (result.StrategiesAdded, result.StrategiesUpdated));
        var discord = Assert.Single(_rig.Strategies.GetStrategies(), s => s.Id == "discord");
        Assert.EndsWith("--dpi-desync-repeats=6", discord.ArgumentsTemplate);
    }

    [Fact]
    public async Task IpSetListGoesAsideWhileTheModeKeepsTheRealListAside()
    {
        var settings = _rig.FilterModes;
        // Set before the sync, so the sync runs while the ipset mode is Any.
        settings.SetIpsetMode(IpsetFilterMode.Any);

        await _sync.SyncFromGitHubAsync();

        Assert.Equal(IpsetFilterMode.Any, settings.GetIpsetMode());
        // Under Any, the live ipset file stays empty after the sync; switching to Loaded brings in
        // the synced list, so the sync kept it elsewhere.
        Assert.Equal(string.Empty, File.ReadAllText(_rig.Paths.IpsetAllFile));
        settings.SetIpsetMode(IpsetFilterMode.Loaded);
        Assert.Equal("162.159.128.0/19\n", File.ReadAllText(_rig.Paths.IpsetAllFile));
    }

    [Fact]
    public async Task StartupSyncRunsOnceInAWhile()
    {
        await _sync.SyncOnStartupAsync();
        var list = Path.Combine(_rig.Paths.ListsDirectory, "list-general.txt");
        Assert.Equal("discord.com\ndiscord.gg\n", File.ReadAllText(list));

        WriteUpstream("lists/list-general.txt", "discord.media\n");
        // The second startup sync soon after the first is skipped, so the upstream change does not
        // arrive.
        await _sync.SyncOnStartupAsync();

        Assert.Equal("discord.com\ndiscord.gg\n", File.ReadAllText(list));
    }

    [Fact]
    public async Task UnreachableSourceGivesTheOfflineErrorAndLeavesTheFiles()
    {
        _rig.Bootstrap.EnsureInitialized();
        var list = Path.Combine(_rig.Paths.ListsDirectory, "list-general.txt");
        var (listBefore, catalogBefore) = (File.ReadAllText(list), File.ReadAllText(_rig.Paths.StrategiesCatalogFile));
        // Stopping the stub makes the upstream unreachable for both calls below.
        await _github.DisposeAsync();

        // The manual update surfaces HttpRequestException, while the startup sync returns without
        // throwing; neither touches the list or the catalog.
        await Assert.ThrowsAsync<HttpRequestException>(() => new ZapretListsUpdateService(_sync).UpdateListsAsync());
        await _sync.SyncOnStartupAsync();

        Assert.Equal(listBefore, File.ReadAllText(list));
        Assert.Equal(catalogBefore, File.ReadAllText(_rig.Paths.StrategiesCatalogFile));
    }

    /// <summary>
    /// Produces a batch file shaped like upstream's: a header that sets BIN and LISTS, then a start
    /// line running winws.exe with the given lines joined by CRLF. Callers end every line but the
    /// last with " ^".
    /// </summary>
    private static string Batch(params string[] winwsLines) =>
        "@echo off\r\nchcp 65001 > nul\r\n\r\nset \"BIN=%~dp0bin\\\"\r\nset \"LISTS=%~dp0lists\\\"\r\ncd /d %BIN%\r\n\r\n"
        + "start \"zapret: %~n0\" /min \"%BIN%winws.exe\" " + string.Join("\r\n", winwsLines) + "\r\n";

    private void WriteUpstream(string path, string content)
    {
        // Paths such as "lists/list-general.txt" keep their forward slashes; the parent directory
        // is created first because File.WriteAllText does not create it.
        var file = Path.Combine(_github.RepositoryFolder, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, content);
    }
}
