/*
 * Names the seven speed test providers, from Cloudflare to Ovh.
 */
namespace Detour.Models.App;

public enum SpeedTestProvider
{
    Cloudflare,
    Google,
    Yandex,
    Microsoft,
    Tele2,
    LibreSpeed,
    Ovh
}
