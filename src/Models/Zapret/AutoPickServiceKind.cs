/*
 * Names the seven services known to auto-pick, from Discord to WhatsApp.
 */
namespace Detour.Models.Zapret;

public enum AutoPickServiceKind
{
    Discord,
    YouTube,
    Telegram,
    Twitch,
    GitHub,
    Instagram,
    WhatsApp
}
