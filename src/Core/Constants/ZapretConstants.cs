namespace Detour.Core.Constants;

public static class ZapretConstants
{
    /// <summary>
    /// The working copy of the zapret bundle, laid out from the bundled files at start-up.
    /// </summary>
    public static string AppDataDirectory => Path.Combine(AppDataPaths.Root, "zapret");

    /// <summary>
    /// The public zapret bundle on GitHub that the remote sync follows: strategies are the .bat files
    /// in its root, lists are lists/*.txt, fake payloads are bin/*.bin.
    /// </summary>
    public const string RemoteOwner = "Flowseal";
    public const string RemoteRepository = "zapret-discord-youtube";
    public const string RemoteBranch = "main";

    /// <summary>
    /// GitHub's REST API and raw file host. The environment variable DETOUR_GITHUB_URL, read on every
    /// access, replaces both with one address (a stand-in on this machine) that serves both kinds of path.
    /// </summary>
    public static string GitHubApiUrl => GitHubUrlOverride ?? "https://api.github.com";
    public static string GitHubRawUrl => GitHubUrlOverride ?? "https://raw.githubusercontent.com";

    /// <summary>
    /// The quiet sync at start-up runs at most once in this interval.
    /// </summary>
    public static readonly TimeSpan StartupSyncInterval = TimeSpan.FromHours(12);

    private static string? GitHubUrlOverride =>
        Environment.GetEnvironmentVariable("DETOUR_GITHUB_URL")?.Trim().TrimEnd('/') is { Length: > 0 } url
            ? url
            : null;
}
