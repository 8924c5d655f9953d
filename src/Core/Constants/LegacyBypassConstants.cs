namespace Detour.Core.Constants;

public static class LegacyBypassConstants
{
    /// <summary>
    /// Windows services of other DPI-bypass tools and of older bypass installs that hold the
    /// WinDivert driver or the same traffic. Never "zapret": that is this program's own background
    /// service.
    /// </summary>
    public static IEnumerable<string> ConflictingServiceNames { get; } =
    [
        "GoodbyeDPI",
        "discordfix_zapret",
        "winws1",
        "winws2"
    ];
}
