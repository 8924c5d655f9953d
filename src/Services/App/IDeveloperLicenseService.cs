using Detour.Models.Admin;

namespace Detour.Services.App;

/// <summary>
/// The licence server's admin API behind the Developer page. A call the server refuses with 401
/// throws with the AdminUnauthorized text.
/// </summary>
public interface IDeveloperLicenseService
{
    bool IsConfigured { get; }

    Task<DeveloperLicenseUsersResponse> GetUsersAsync();

    Task<DeveloperServerStatsResponse> GetServerStatsAsync();

    Task<DeveloperLicenseActionResponse> RevokeAsync(string machineId);

    Task<DeveloperLicenseActionResponse> RestoreAsync(string machineId);

    Task<DeveloperLicenseActionResponse> IssueAsync(string machineId, int days, int hours, int minutes, bool lifetime);

    Task<DeveloperLicenseActionResponse> SaveNoteAsync(string machineId, string note);

    /// <summary>A successful reply with no expiry means lifetime.</summary>
    Task<DeveloperLicenseActionResponse> ExtendAsync(string machineId, int days);

    Task<DeveloperBulkActionResponse> RevokeBulkAsync(IEnumerable<string> machineIds);

    Task<DeveloperBulkActionResponse> RestoreBulkAsync(IEnumerable<string> machineIds);
}
