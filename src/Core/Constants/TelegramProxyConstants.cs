namespace Detour.Core.Constants;

public static class TelegramProxyConstants
{
    /// <summary>
    /// "dc:ip" lines, the form the Telegram page edits: the address each data centre's WebSocket
    /// domain is reached through.
    /// </summary>
    public static readonly IReadOnlyList<string> DefaultDcIps = ["2:149.154.167.220", "4:149.154.167.220"];
}
