/*
 * Declares paired get and set calls for the game filter mode and the ipset filter mode.
 */
using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

public interface IZapretSettingsService
{
    GameFilterMode GetGameFilterMode();

    void SetGameFilterMode(GameFilterMode mode);

    IpsetFilterMode GetIpsetMode();

    void SetIpsetMode(IpsetFilterMode mode);
}
