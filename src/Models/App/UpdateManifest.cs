/*
 * Carries an update's version plus optional package, download and release-page links, notes,
 * SHA-256 hash and signature; only Version starts non-null.
 */
namespace Detour.Models.App;

public sealed class UpdateManifest
{
    public string Version { get; set; } = string.Empty;
    public string? PackageUrl { get; set; }
    public string? DownloadUrl { get; set; }
    public string? ReleasePageUrl { get; set; }
    public string? Notes { get; set; }
    public string? PackageSha256 { get; set; }
    public string? Signature { get; set; }
}
