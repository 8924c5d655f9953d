/*
 * Whether the game filter is off or covers TCP/UDP, TCP only, UDP only.
 */
namespace Detour.Models.Zapret;

public enum GameFilterMode
{
    Disabled,
    TcpAndUdp,
    TcpOnly,
    UdpOnly
}
