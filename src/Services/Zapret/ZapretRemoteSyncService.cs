using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Detour.Core.Constants;
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

/// <summary>
/// Follows the upstream zapret bundle on GitHub (ZapretConstants.Remote*): asks for the head commit of
/// its branch and, when that commit was not synced before, reads its file listing and raw files. Each
/// strategy .bat in the repository root becomes a catalog entry merged by id into strategies.json;
/// changed lists/*.txt and bin/*.bin are written into the data folder. The last synced commit and the
/// time of the last check are kept in remote-sync.json in the data folder.
/// </summary>
public sealed partial class ZapretRemoteSyncService(
    IZapretPaths paths,
    StrategyCatalogService catalogService,
    IZapretStrategyService strategyService) : IZapretRemoteSyncService
{
    private const string WinwsCommand = "%BIN%winws.exe\"";

    private static readonly HttpClient HttpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(30),
        DefaultRequestHeaders =
        {
            { "User-Agent", "Detour-ZapretSync" },
            { "Accept", "application/vnd.github+json" }
        }
    };

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private string StateFile => Path.Combine(paths.DataRoot, "remote-sync.json");

    public async Task<ZapretRemoteSyncResult> SyncFromGitHubAsync(CancellationToken cancellationToken = default)
    {
        var repository = $"{ZapretConstants.RemoteOwner}/{ZapretConstants.RemoteRepository}";
        using var head = await GetJsonAsync(
            $"{ZapretConstants.GitHubApiUrl}/repos/{repository}/commits/{ZapretConstants.RemoteBranch}",
            cancellationToken).ConfigureAwait(false);
        var commitSha = head.RootElement.GetProperty("sha").GetString()!;
        if (ReadState()?.CommitSha == commitSha)
        {
            WriteState(commitSha);
            return new ZapretRemoteSyncResult { AlreadyUpToDate = true, CommitSha = commitSha };
        }

        var treeSha = head.RootElement.GetProperty("commit").GetProperty("tree").GetProperty("sha").GetString();
        using var tree = await GetJsonAsync(
            $"{ZapretConstants.GitHubApiUrl}/repos/{repository}/git/trees/{treeSha}?recursive=1",
            cancellationToken).ConfigureAwait(false);

        // Everything is downloaded before anything is written, so a failed sync leaves the files as they were.
        var files = new Dictionary<string, byte[]>();
        foreach (var item in tree.RootElement.GetProperty("tree").EnumerateArray())
        {
            var path = item.GetProperty("path").GetString()!;
            if (item.GetProperty("type").GetString() != "blob" || FolderOf(path) is null)
                continue;

            var escaped = string.Join('/', path.Split('/').Select(Uri.EscapeDataString));
            files[path] = await HttpClient.GetByteArrayAsync(
                $"{ZapretConstants.GitHubRawUrl}/{repository}/{commitSha}/{escaped}",
                cancellationToken).ConfigureAwait(false);
        }

        var details = new List<string>();
        var (added, updated) = MergeStrategies(files, details);
        var lists = WriteChangedFiles(files, "lists", paths.ListsDirectory, details);
        var bins = WriteChangedFiles(files, "bin", paths.BinDirectory, details);
        WriteState(commitSha);

        return new ZapretRemoteSyncResult
        {
            CommitSha = commitSha,
            StrategiesAdded = added,
            StrategiesUpdated = updated,
            ListsUpdated = lists,
            BinsUpdated = bins,
            Details = details
        };
    }

    public async Task SyncOnStartupAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            if (DateTime.UtcNow - (ReadState()?.CheckedAtUtc ?? DateTime.MinValue) < ZapretConstants.StartupSyncInterval)
                return;

            await SyncFromGitHubAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Nothing awaits this task. Offline, the local files stay and the next start tries again.
        }
    }

    /// <summary>
    /// The repository folder a synced file comes from: "" for the strategy .bat files in the root,
    /// "lists" for lists/*.txt, "bin" for the fake payloads bin/*.bin; null for every other file.
    /// </summary>
    private static string? FolderOf(string path)
    {
        var folder = Path.GetDirectoryName(path);
        return (folder, Path.GetExtension(path).ToLowerInvariant()) switch
        {
            ("", ".bat") or ("lists", ".txt") or ("bin", ".bin") => folder,
            _ => null
        };
    }

    private (int Added, int Updated) MergeStrategies(Dictionary<string, byte[]> files, List<string> details)
    {
        var catalog = catalogService.LoadCatalog();
        int added = 0, updated = 0;
        foreach (var (path, content) in files.Where(f => FolderOf(f.Key) == ""))
        {
            if (ToArguments(Encoding.UTF8.GetString(content)) is not { } arguments)
                continue;

            var name = Path.GetFileNameWithoutExtension(path);
            var id = IdSeparatorRegex().Replace(name.ToLowerInvariant(), "-").Trim('-');
            var entry = catalog.Strategies.Find(e => e.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            if (entry is null)
            {
                catalog.Strategies.Add(new StrategyCatalogEntry { Id = id, DisplayName = name, Arguments = arguments });
                added++;
            }
            else if (entry.Arguments != arguments)
            {
                entry.Arguments = arguments;
                updated++;
            }
            else
            {
                continue;
            }

            details.Add(path);
        }

        if (added + updated > 0)
        {
            Directory.CreateDirectory(paths.DataRoot);
            File.WriteAllText(paths.StrategiesCatalogFile, JsonSerializer.Serialize(catalog, JsonOptions));
            strategyService.InvalidateCache();
        }

        return (added, updated);
    }

    /// <summary>
    /// The arguments of the batch file's winws.exe line, with its ^-continued lines joined, or null when
    /// the file starts no winws. The bundle's %BIN%, %LISTS% and game-filter variables already are
    /// WinwsArgumentsBuilder's placeholders.
    /// </summary>
    private static string? ToArguments(string batch)
    {
        var line = LineContinuationRegex().Replace(batch, " ")
            .Split('\n')
            .FirstOrDefault(l => l.Contains(WinwsCommand, StringComparison.OrdinalIgnoreCase));
        if (line is null)
            return null;

        var arguments = line[(line.IndexOf(WinwsCommand, StringComparison.OrdinalIgnoreCase) + WinwsCommand.Length)..];
        return WhitespaceRegex().Replace(arguments, " ").Trim();
    }

    private int WriteChangedFiles(Dictionary<string, byte[]> files, string folder, string directory, List<string> details)
    {
        var count = 0;
        foreach (var (path, content) in files.Where(f => FolderOf(f.Key) == folder))
        {
            var target = Path.Combine(directory, Path.GetFileName(path));
            // The user's exclusion list is theirs; while the IP-set mode keeps the real list aside,
            // the new one goes aside too.
            if (target == paths.ListExcludeUserFile)
                continue;
            if (target == paths.IpsetAllFile && File.Exists(paths.IpsetBackupFile))
                target = paths.IpsetBackupFile;
            if (File.Exists(target) && File.ReadAllBytes(target).AsSpan().SequenceEqual(content))
                continue;

            Directory.CreateDirectory(directory);
            File.WriteAllBytes(target, content);
            details.Add(path);
            count++;
        }

        return count;
    }

    private static async Task<JsonDocument> GetJsonAsync(string url, CancellationToken cancellationToken) =>
        JsonDocument.Parse(await HttpClient.GetStringAsync(url, cancellationToken).ConfigureAwait(false));

    private SyncState? ReadState()
    {
        try
        {
            return File.Exists(StateFile) ? JsonSerializer.Deserialize<SyncState>(File.ReadAllText(StateFile)) : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private void WriteState(string commitSha)
    {
        Directory.CreateDirectory(paths.DataRoot);
        File.WriteAllText(StateFile, JsonSerializer.Serialize(new SyncState(commitSha, DateTime.UtcNow)));
    }

    private sealed record SyncState(string? CommitSha, DateTime CheckedAtUtc);

    [GeneratedRegex(@"\^[ \t]*\r?\n")]
    private static partial Regex LineContinuationRegex();

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhitespaceRegex();

    [GeneratedRegex(@"[^\p{L}\p{Nd}]+")]
    private static partial Regex IdSeparatorRegex();
}
