using System.Net;
using System.Net.Http.Json;
using Detour.Core.Constants;
using Detour.Core.Licensing;
using Detour.Core.Localization;

namespace Detour.Services.App;

/// <summary>
/// Talks to the licence server at ServerConstants. Bodies are sent in snake_case like the install
/// registration; replies are read with the web defaults. A failed status fetch keeps the last
/// snapshot and never invents an active one.
/// </summary>
public sealed class RemoteLicenseService : IRemoteLicenseService
{
    private const string AdminKeyHeader = "X-Admin-Key";

    private static readonly HttpClient HttpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(10),
        DefaultRequestHeaders = { { "User-Agent", "Detour-License" } },
    };

    private RemoteLicenseSnapshot? _cached;
    private DateTime _lastAttemptUtc = DateTime.MinValue;

    public bool IsConfigured => ServerConstants.IsConfigured;

    public RemoteLicenseSnapshot? GetCached() => _cached;

    public void ForceRefresh()
    {
        try
        {
            // On the thread pool, so blocking here cannot deadlock a caller's context.
            Task.Run(() => FetchStatusAsync(CancellationToken.None)).GetAwaiter().GetResult();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Stale is measured from the last attempt, so an unreachable server is asked again only after
    /// the interval.
    /// </summary>
    public void RefreshIfStale()
    {
        if (DateTime.UtcNow - _lastAttemptUtc >= ServerConstants.LicenseInactiveRefreshInterval)
            ForceRefresh();
    }

    public async Task RefreshOnStartupAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await FetchStatusAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
        }
    }

    public async Task<RemoteLicenseActivateResponse?> TryActivateAsync(
        string code,
        string? referralCode = null,
        CancellationToken cancellationToken = default)
    {
        if (!IsConfigured)
            return null;

        try
        {
            var body = new
            {
                code,
                machine_id = MachineFingerprint.DisplayId,
                hostname = InstallMetadata.Hostname,
                referral_code = referralCode,
            };
            using var response = await HttpClient
                .PostAsJsonAsync(ServerConstants.LicenseActivateUrl, body, cancellationToken)
                .ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content
                .ReadFromJsonAsync<RemoteLicenseActivateResponse>(cancellationToken)
                .ConfigureAwait(false);
        }
        catch
        {
            return null;
        }
    }

    public async Task<RemoteGenerateCodeResponse?> TryGenerateCodeAsync(
        string machineDisplayId,
        int days,
        int hours,
        int minutes,
        bool lifetime,
        CancellationToken cancellationToken = default)
    {
        try
        {
            return await SendAdminAsync<RemoteGenerateCodeResponse>(
                    HttpMethod.Post,
                    "/generate-code",
                    new { machine_id = machineDisplayId, days, hours, minutes, lifetime },
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch (UnauthorizedAccessException exception)
        {
            return new RemoteGenerateCodeResponse { Error = exception.Message };
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A call to the server's admin API at ServerConstants.AdminApiUrl + path, with the admin key
    /// when one is configured. HTTP 401 throws UnauthorizedAccessException with the AdminUnauthorized
    /// text; other failures throw as HttpClient does.
    /// </summary>
    internal static async Task<T> SendAdminAsync<T>(
        HttpMethod method,
        string path,
        object? body,
        CancellationToken cancellationToken = default) where T : class, new()
    {
        using var request = new HttpRequestMessage(method, ServerConstants.AdminApiUrl + path);
        if (body is not null)
            request.Content = JsonContent.Create(body);
        if (LicenseAdminConfig.HasRemoteAdminApiKey)
            request.Headers.Add(AdminKeyHeader, LicenseAdminConfig.RemoteAdminApiKey);

        using var response = await HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new UnauthorizedAccessException(AppCopy.DeveloperPanel.AdminUnauthorized);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(cancellationToken).ConfigureAwait(false) ?? new T();
    }

    private async Task FetchStatusAsync(CancellationToken cancellationToken)
    {
        if (!IsConfigured)
            return;

        _lastAttemptUtc = DateTime.UtcNow;
        using var response = await HttpClient
            .PostAsJsonAsync(ServerConstants.LicenseStatusUrl, new { machine_id = MachineFingerprint.DisplayId }, cancellationToken)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var snapshot = await response.Content
            .ReadFromJsonAsync<RemoteLicenseSnapshot>(cancellationToken)
            .ConfigureAwait(false);
        if (snapshot is not null)
            _cached = snapshot with { FetchedAtUtc = DateTime.UtcNow };
    }
}
