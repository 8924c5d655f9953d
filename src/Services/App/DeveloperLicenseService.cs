/*
 * Wraps the licence server's admin API for the developer panel: each method sends one request
 * through RemoteLicenseService.SendAdminAsync with a relative path and, for writes, an anonymous
 * body. Single-machine actions share Action, which always posts and expects a
 * DeveloperLicenseActionResponse; reads and bulk calls go to SendAdminAsync directly. Only
 * GetUsersAsync post-processes its result, before returning it.
 */
using Detour.Core.Constants;
using Detour.Core.Localization;
using Detour.Models.Admin;

namespace Detour.Services.App;

/// <summary>
/// Admin calls through RemoteLicenseService.SendAdminAsync. The users' display labels are filled
/// here from the raw fields.
/// </summary>
public sealed class DeveloperLicenseService : IDeveloperLicenseService
{
    /// <summary>
    /// False when no server address is set, in which case every admin URL, including the one these
    /// calls build on, is empty.
    /// </summary>
    public bool IsConfigured => ServerConstants.IsConfigured;

    public async Task<DeveloperLicenseUsersResponse> GetUsersAsync()
    {
        var response = await RemoteLicenseService
            .SendAdminAsync<DeveloperLicenseUsersResponse>(HttpMethod.Get, "/users", null)
            .ConfigureAwait(false);
        // Labels are set on the user objects in place, so the response is returned as received
        // with its labels already filled.
        foreach (var user in response.Users)
            FillLabels(user);
        return response;
    }

    public Task<DeveloperServerStatsResponse> GetServerStatsAsync() =>
        RemoteLicenseService.SendAdminAsync<DeveloperServerStatsResponse>(HttpMethod.Get, "/stats", null);

    public Task<DeveloperLicenseActionResponse> RevokeAsync(string machineId) =>
        Action("/revoke", new { machine_id = machineId });

    public Task<DeveloperLicenseActionResponse> RestoreAsync(string machineId) =>
        Action("/restore", new { machine_id = machineId });

    public Task<DeveloperLicenseActionResponse> IssueAsync(string machineId, int days, int hours, int minutes, bool lifetime) =>
        Action("/issue", new { machine_id = machineId, days, hours, minutes, lifetime });

    public Task<DeveloperLicenseActionResponse> SaveNoteAsync(string machineId, string note) =>
        Action("/note", new { machine_id = machineId, note });

    public Task<DeveloperLicenseActionResponse> ExtendAsync(string machineId, int days) =>
        Action("/extend", new { machine_id = machineId, days });

    /// <summary>
    /// ToList enumerates the given sequence once, so the body carries a fixed list rather than a
    /// lazy query.
    /// </summary>
    public Task<DeveloperBulkActionResponse> RevokeBulkAsync(IEnumerable<string> machineIds) =>
        RemoteLicenseService.SendAdminAsync<DeveloperBulkActionResponse>(
            HttpMethod.Post, "/revoke-bulk", new { machine_ids = machineIds.ToList() });

    public Task<DeveloperBulkActionResponse> RestoreBulkAsync(IEnumerable<string> machineIds) =>
        RemoteLicenseService.SendAdminAsync<DeveloperBulkActionResponse>(
            HttpMethod.Post, "/restore-bulk", new { machine_ids = machineIds.ToList() });

    private static Task<DeveloperLicenseActionResponse> Action(string path, object body) =>
        RemoteLicenseService.SendAdminAsync<DeveloperLicenseActionResponse>(HttpMethod.Post, path, body);

    /// <summary>
    /// Revoked wins over every other state; a licence that is neither active nor revoked is expired.
    /// Empty hostname, IP and expiry show as a dash.
    /// </summary>
    private static void FillLabels(DeveloperLicenseUser user)
    {
        // Order decides the label: a user without a licence shows as not activated before the
        // active check runs, and lifetime shows only for an active licence.
        user.StatusLabel = user.IsRevoked ? AppCopy.DeveloperPanel.StatusRevoked
            : !user.HasLicense ? AppCopy.DeveloperPanel.StatusNotActivated
            : !user.IsActive ? AppCopy.DeveloperPanel.StatusExpired
            : user.IsLifetime ? AppCopy.DeveloperPanel.StatusLifetime
            : AppCopy.DeveloperPanel.StatusActive;
        // A lifetime licence ignores ExpiresAtUtc even when the server sends one.
        user.ExpiresLabel = user.IsLifetime ? AppCopy.DeveloperPanel.ExpiresLifetime : FormatDate(user.ExpiresAtUtc);
        user.HostnameLabel = string.IsNullOrWhiteSpace(user.Hostname) ? "—" : user.Hostname;
        user.IpAddressLabel = string.IsNullOrWhiteSpace(user.IpAddress) ? "—" : user.IpAddress;
    }

    /// <summary>
    /// Converts from UTC to local time first; no culture is passed, so the current culture applies.
    /// </summary>
    private static string FormatDate(DateTime? utc) =>
        utc?.ToLocalTime().ToString("dd.MM.yyyy HH:mm") ?? "—";
}
