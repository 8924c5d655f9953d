namespace Detour.Core.Constants;

public static class LicenseConstants
{
    /// <summary>
    /// The start-up licence gate, the refresher and the start-up licence tasks. Always on.
    /// </summary>
    public const bool IsRequired = true;

    /// <summary>
    /// Empty while no server is configured, which turns revocation off.
    /// </summary>
    public static readonly string RevocationListUrl = ServerConstants.Url("/license/revocations");

    public static readonly TimeSpan RevocationRefreshInterval = TimeSpan.FromHours(6);
    public static readonly TimeSpan RevocationRevalidateInterval = TimeSpan.FromMinutes(30);
}
