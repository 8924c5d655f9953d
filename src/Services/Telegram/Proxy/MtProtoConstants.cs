namespace Detour.Services.Telegram.Proxy;

internal static class MtProtoConstants
{
    public const uint Abridged = 0xEFEFEFEF;
    public const uint Intermediate = 0xEEEEEEEE;
    public const uint PaddedIntermediate = 0xDDDDDDDD;

    /// <summary>
    /// Telegram's own DC addresses, dialled on port 443 by the TCP path. Not the same list as
    /// TelegramProxyConstants.DefaultDcIps, which holds the "dc:ip" redirect lines the page shows.
    /// </summary>
    public static readonly IReadOnlyDictionary<int, string> DefaultDcIps = new Dictionary<int, string>
    {
        [1] = "149.154.175.50",
        [2] = "149.154.167.51",
        [3] = "149.154.175.100",
        [4] = "149.154.167.91",
        [5] = "149.154.171.5",
    };

    /// <summary>
    /// WebSocket front-ends of a DC, in the order they are tried. Media connections prefer the
    /// "-1" host.
    /// </summary>
    public static IEnumerable<string> WsDomains(int dcId, bool isMedia)
    {
        var main = $"kws{dcId}.web.telegram.org";
        var media = $"kws{dcId}-1.web.telegram.org";
        return isMedia ? [media, main] : [main, media];
    }
}
