/*
 * Names the three ipset filter modes: None, Loaded and Any.
 */
namespace Detour.Models.Zapret;

public enum IpsetFilterMode
{
    None,
    Loaded,
    Any
}
