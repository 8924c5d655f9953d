/*
 * Plain data shapes for the admin license API: a per-install user record, plus response envelopes
 * for listing users, acting on one license, reading server statistics and running bulk actions.
 * Each of the four envelopes pairs an Ok flag with an Error string. Non-nullable strings and the
 * Users list start out empty rather than null, so a freshly built object never needs a null check
 * on them.
 */
namespace Detour.Models.Admin;

/// <summary>Single user/install slot returned by the admin license API.</summary>
public sealed class DeveloperLicenseUser
{
    public string MachineId { get; set; } = string.Empty;
    public bool IsRevoked { get; set; }
    public bool IsLifetime { get; set; }
    /// <summary>
    /// Nullable, unlike CreatedAtUtc and UpdatedAtUtc, so an entry can carry no expiry date;
    /// lifetime status is held separately in IsLifetime.
    /// </summary>
    public DateTime? ExpiresAtUtc { get; set; }
    public bool IsActive { get; set; }
    public string StatusLabel { get; set; } = string.Empty;
    public string ExpiresLabel { get; set; } = string.Empty;
    public string? Note { get; set; }
    public string? Hostname { get; set; }
    public string? IpAddress { get; set; }
    /// <summary>
    /// The label strings default to empty and are never null, while the raw Hostname and IpAddress
    /// values may be null.
    /// </summary>
    public string HostnameLabel { get; set; } = string.Empty;
    public string IpAddressLabel { get; set; } = string.Empty;
    public bool HasLicense { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
    public DateTime? LastSeenUtc { get; set; }
    public string LastSeenLabel { get; set; } = string.Empty;
}

public sealed class DeveloperLicenseUsersResponse
{
    public bool Ok { get; set; }
    public List<DeveloperLicenseUser> Users { get; set; } = [];
    public string Error { get; set; } = string.Empty;
}

public sealed class DeveloperLicenseActionResponse
{
    public bool Ok { get; set; }
    public string MachineId { get; set; } = string.Empty;
    public DateTime? ExpiresAtUtc { get; set; }
    public string Error { get; set; } = string.Empty;
}

public sealed class DeveloperServerStatsResponse
{
    public bool Ok { get; set; }
    /// <summary>
    /// Nullable, so a response can arrive without statistics; check it along with Ok.
    /// </summary>
    public DeveloperServerStats? Stats { get; set; }
    public string Error { get; set; } = string.Empty;
}

public sealed class DeveloperServerStats
{
    public int TotalUsers { get; set; }
    public int ActiveSubscriptions { get; set; }
    public int InstallCount { get; set; }
    public int RevokedCount { get; set; }
    /// <summary>
    /// Stored as long because int tops out at 2,147,483,647 bytes, about 2 GiB.
    /// </summary>
    public long DatabaseBytes { get; set; }
    public DateTime ServerTimeUtc { get; set; }
}

public sealed class DeveloperBulkActionResponse
{
    public bool Ok { get; set; }
    public int Processed { get; set; }
    public string Error { get; set; } = string.Empty;
}
