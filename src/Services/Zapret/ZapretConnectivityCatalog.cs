using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

/// <summary>
/// The sites a full connectivity check probes. Each name starts with its service's
/// AutoPickServiceKind name, which is how AutoPickTargetCatalog groups the results by service.
/// </summary>
public static class ZapretConnectivityCatalog
{
    public static IReadOnlyList<ConnectivityTarget> StandardTargets { get; } =
    [
        new("Discord", "https://discord.com"),
        new("Discord CDN", "https://cdn.discordapp.com"),
        new("YouTube", "https://www.youtube.com"),
        new("YouTube video", "https://redirector.googlevideo.com"),
        new("Telegram", "https://web.telegram.org"),
        new("Twitch", "https://www.twitch.tv"),
        new("GitHub", "https://github.com"),
        new("Instagram", "https://www.instagram.com"),
        new("WhatsApp", "https://web.whatsapp.com"),
    ];
}
