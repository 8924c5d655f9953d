/*
 * Holds the PEM public key text as a constant, plus a check that the text has the PEM public-key
 * markers.
 */
namespace Detour.Core.Updates;

/// <summary>
/// Публичный ключ для проверки RSA-PSS подписи пакета обновления.
/// </summary>
internal static class UpdateSigningPublicKey
{
    public const string Pem = "-----BEGIN PUBLIC KEY-----\nMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA6Ou6TZFcoBgplbQgnE39\nOquT2/nWI4mEWyuWF/myYUT3/97mF1o2RKbWRE7xog+oT+oCSe70Ombgc8uepyb5\nEeox4Znit/j5epjFA7Vr41FvLfOmTEdiqMn7OLCVmxCrrhnZyMVjO+Enh4kctU4K\n23/mCv7l3X5ibv9a0Y2bb36Cix3VPeARtsVJ4HKyFrq8USjOgOseTd3WnOXGgPc2\n5SC4bKwtDADWTKrnhAU88O6XW24xh2Na1AYWvZJvUN+ZJxoebpFh1dSunVEydScE\nUJ90RF5MJ10n7muGAY+o2dHWaPZi1vFl0WMrE5b8op2x0/D4PYFzWBXukINLo6nr\nQQIDAQAB\n-----END PUBLIC KEY-----";

    /// <summary>
    /// Only looks for marker text and does not parse the key, so with this constant it is always
    /// true.
    /// </summary>
    public static bool IsConfigured =>
        Pem.Contains("BEGIN", StringComparison.Ordinal)
        && Pem.Contains("PUBLIC KEY", StringComparison.Ordinal);
}
