namespace Detour.Core.Constants;

/// <summary>
/// The licence and update server. Its address is not in the code: it comes from the environment
/// variable DETOUR_SERVER_URL, read once. Unset or empty leaves the server not configured and every
/// URL below empty.
/// </summary>
public static class ServerConstants
{
    private static readonly string BaseUrl =
        (Environment.GetEnvironmentVariable("DETOUR_SERVER_URL") ?? string.Empty).Trim().TrimEnd('/');

    public static bool IsConfigured => BaseUrl.Length > 0;

    public static readonly string LicenseRegisterUrl = Url("/license/register");
    public static readonly string LicenseActivateUrl = Url("/license/activate");
    public static readonly string LicenseStatusUrl = Url("/license/status");
    /// <summary>
    /// The admin API (users, stats, revoke, issue, code generation); each call adds its own path.
    /// </summary>
    public static readonly string AdminApiUrl = Url("/admin");
    /// <summary>
    /// Leads to the Telegram bot that binds and renews a machine, given its ID as ?start=.
    /// </summary>
    public static readonly string TelegramBotUrl = Url("/bot");
    public static readonly string UpdateManifestUrl = Url("/updates/manifest.json");
    /// <summary>
    /// Its host is the only one update packages may be downloaded from.
    /// </summary>
    public static readonly string UpdateServerOrigin = Url("/");

    /// <summary>
    /// No release repository is known, so the GitHub fallback of the update check stays off.
    /// </summary>
    public const string GitHubOwner = "";
    public const string GitHubRepo = "";

    public static readonly TimeSpan LicenseRefreshInterval = TimeSpan.FromHours(1);
    public static readonly TimeSpan LicenseInactiveRefreshInterval = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan LicenseSyncInterval = TimeSpan.FromMinutes(10);

    /// <summary>
    /// The server address plus <paramref name="path"/>, or empty when no server is configured.
    /// </summary>
    internal static string Url(string path) => IsConfigured ? BaseUrl + path : string.Empty;
}
