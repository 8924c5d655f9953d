/*
 * Decides whether a machine id appears on a remotely published revocation list. The last fetched
 * list is kept in memory and in a protected local cache file, which the constructor loads, so a
 * new instance starts from the last saved list. IsRevoked picks between a staleness refresh and a
 * revalidation refresh depending on whether the id already looks revoked, then records or clears a
 * sticky revoked flag on disk. All fetches end in RefreshAsync, whose ApplyRemoteList swaps the
 * whole set under the lock and persists it. Synchronous callers wrap the fetch in a bounded wait
 * and swallow its failures.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Detour.Core.Constants;
using Detour.Core.Security;
using Detour.Models.App;

namespace Detour.Services.App;

public sealed class LicenseRevocationService : ILicenseRevocationService
{
    /// <summary>
    /// One client is shared by every instance, and its 12 second timeout matches the wait in
    /// RunNetworkRefresh.
    /// </summary>
    private static readonly HttpClient HttpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(12),
        DefaultRequestHeaders = { { "User-Agent", "Detour-LicenseCheck" } }
    };

    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly string _cachePath;
    private readonly string _stickyRevokedPath;
    private readonly object _sync = new();
    /// <summary>
    /// Replaced wholesale rather than mutated, and read only under _sync; ids are stored uppercased
    /// by NormalizeId.
    /// </summary>
    private HashSet<string> _revokedIds = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// MinValue means no list has been fetched or loaded, and ShouldRefresh treats it as always
    /// due.
    /// </summary>
    private DateTime _lastRefreshUtc = DateTime.MinValue;
    private DateTime _lastRevalidateUtc = DateTime.MinValue;

    public LicenseRevocationService()
    {
        var root = Detour.Core.Constants.AppDataPaths.Root;
        Directory.CreateDirectory(root);
        _cachePath = Path.Combine(root, "license-revocation-cache.bin");
        _stickyRevokedPath = Path.Combine(root, "license-revoked.sticky.bin");
        LoadCache();
    }

    public bool IsRevoked(string machineDisplayId)
    {
        if (string.IsNullOrWhiteSpace(LicenseConstants.RevocationListUrl))
            return false;

        var id = NormalizeId(machineDisplayId);
        // Read before any refresh, so it reflects the state prior to this check.
        var stickyRevoked = ProtectedLocalStore.ReadFlag(_stickyRevokedPath, fallback: false);

        // Refresh failures are swallowed, so after either call the previous list is still in
        // force.
        if (IsCachedRevoked(id) || stickyRevoked)
            RevalidateIfRevokedCached();
        else
            RefreshIfStale();

        lock (_sync)
        {
            var revokedNow = _revokedIds.Contains(id);
            if (revokedNow)
                ProtectedLocalStore.WriteFlag(_stickyRevokedPath, true);
            else if (stickyRevoked && _lastRefreshUtc > DateTime.MinValue)
                ProtectedLocalStore.WriteFlag(_stickyRevokedPath, false);

            // Example: the sticky flag is set, there is no cache and the network is down, so
            // _lastRefreshUtc is MinValue and the result is true. Once any list without the id is
            // applied, the result is false.
            return revokedNow || (stickyRevoked && _lastRefreshUtc == DateTime.MinValue);
        }
    }

    public void ForceRefresh()
    {
        if (string.IsNullOrWhiteSpace(LicenseConstants.RevocationListUrl))
            return;

        // If the fetch fails, the timestamp stays at MinValue, so the next RefreshIfStale retries
        // immediately.
        _lastRefreshUtc = DateTime.MinValue;
        TryNetworkRefresh();
    }

    /// <summary>Refresh the remote revocation list when the cache is stale.</summary>
    public void RefreshIfStale()
    {
        if (string.IsNullOrWhiteSpace(LicenseConstants.RevocationListUrl))
            return;

        if (!ShouldRefresh(_lastRefreshUtc, LicenseConstants.RevocationRefreshInterval))
            return;

        TryNetworkRefresh();
    }

    public Task RefreshOnStartupAsync(CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(LicenseConstants.RevocationListUrl))
            return Task.CompletedTask;

        // Completes whether or not the fetch succeeds, because RunNetworkRefreshAsync swallows
        // exceptions.
        return RunNetworkRefreshAsync(() => RefreshAsync(cancellationToken));
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(LicenseConstants.RevocationListUrl))
            return;

        // A millisecond timestamp query parameter plus no-cache headers keep intermediaries from
        // serving a stale list.
        using var request = new HttpRequestMessage(HttpMethod.Get, BuildFetchUrl());
        request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true };
        request.Headers.TryAddWithoutValidation("Pragma", "no-cache");

        using var response = await HttpClient
            .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        // A non-success status throws before ApplyRemoteList, so the previous list is kept.
        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        // A JSON null body is replaced by a default list and still applied.
        var list = await JsonSerializer
                       .DeserializeAsync<LicenseRevocationList>(stream, JsonOptions, cancellationToken)
                       .ConfigureAwait(false)
                   ?? new LicenseRevocationList();
        ApplyRemoteList(list);
    }

    /// <summary>Re-check against the latest revocation list once per revalidate interval.</summary>
    private void RevalidateIfRevokedCached()
    {
        if (!ShouldRefresh(_lastRevalidateUtc, LicenseConstants.RevocationRevalidateInterval))
            return;

        // Set before the attempt, so a failing network is retried once per interval rather than on
        // every check.
        _lastRevalidateUtc = DateTime.UtcNow;
        TryNetworkRefresh();
    }

    private void TryNetworkRefresh()
    {
        try
        {
            RunNetworkRefresh(() => RefreshAsync());
        }
        catch
        {
        }
    }

    private void ApplyRemoteList(LicenseRevocationList list)
    {
        // Blank entries are dropped and ids are normalized the same way lookups are.
        var ids = list.RevokedMachineIds
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Select(NormalizeId)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        lock (_sync)
        {
            _revokedIds = ids;
            _lastRefreshUtc = DateTime.UtcNow;
        }

        SaveCache();
    }

    private bool IsCachedRevoked(string normalizedId)
    {
        lock (_sync) return _revokedIds.Contains(normalizedId);
    }

    private static bool ShouldRefresh(DateTime lastRefreshUtc, TimeSpan interval) =>
        lastRefreshUtc == DateTime.MinValue || DateTime.UtcNow - lastRefreshUtc >= interval;

    private static string BuildFetchUrl()
    {
        var url = LicenseConstants.RevocationListUrl;
        // A URL without a query gets "?t=" appended, and one that already has a query gets "&t=".
        var separator = url.Contains('?', StringComparison.Ordinal) ? '&' : '?';
        return $"{url}{separator}t={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";
    }

    private static void RunNetworkRefresh(Func<Task> refresh)
    {
        var task = Task.Run(refresh);
        // On timeout the task keeps running in the background and may still apply its list later.
        if (!task.Wait(TimeSpan.FromSeconds(12)))
            throw new TimeoutException("License revocation list refresh timed out.");
        // GetResult rethrows the original exception rather than an AggregateException.
        task.GetAwaiter().GetResult();
    }

    private static async Task RunNetworkRefreshAsync(Func<Task> refresh)
    {
        try
        {
            await Task.Run(refresh).ConfigureAwait(false);
        }
        catch
        {
        }
    }

    private void LoadCache()
    {
        // When nothing is returned, the set stays empty and the refresh time stays MinValue.
        var cache = ProtectedLocalStore.ReadJson<RevocationCache>(_cachePath, JsonOptions);
        if (cache == null)
            return;

        lock (_sync)
        {
            _revokedIds = cache.RevokedMachineIds
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Select(NormalizeId)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            _lastRefreshUtc = cache.RefreshedAtUtc;
        }
    }

    private void SaveCache()
    {
        RevocationCache cache;
        lock (_sync)
        {
            cache = new RevocationCache
            {
                RefreshedAtUtc = _lastRefreshUtc,
                RevokedMachineIds = _revokedIds.ToList()
            };
        }

        ProtectedLocalStore.WriteJson(_cachePath, cache, JsonOptions);
    }

    /// <summary>
    /// A null id throws here, so IsRevoked requires a non-null argument.
    /// </summary>
    private static string NormalizeId(string id) => id.Trim().ToUpperInvariant();

    /// <summary>
    /// Persisted shape of the cache file, written from a snapshot taken under _sync.
    /// </summary>
    private sealed class RevocationCache
    {
        public DateTime RefreshedAtUtc { get; set; }
        public List<string> RevokedMachineIds { get; set; } = new();
    }
}
