using System.Security.Cryptography;
using System.Text;

namespace Detour.Core.Licensing;

/// <summary>
/// Developer admin access. The machine list, the unlock credential and the admin API key ship empty,
/// so no machine is authorized, every unlock is refused and admin calls carry no key.
/// </summary>
public static class LicenseAdminConfig
{
    private static readonly string[] AuthorizedMachineIds = [];

    /// <summary>
    /// PBKDF2-SHA256 of "login\npassword" with UnlockSalt. Empty: no credential is stored.
    /// </summary>
    private static readonly byte[] UnlockSalt = [];
    private static readonly byte[] UnlockHash = [];
    private const int UnlockIterations = 100_000;

    /// <summary>Sent to the licence server's admin API. Empty: no key is configured.</summary>
    public static string RemoteAdminApiKey { get; } = string.Empty;

    public static bool HasRemoteAdminApiKey => !string.IsNullOrEmpty(RemoteAdminApiKey);

    public static bool IsMachineAuthorized() =>
        AuthorizedMachineIds.Contains(MachineFingerprint.DisplayId, StringComparer.OrdinalIgnoreCase);

    public static bool VerifyUnlockCredentials(string login, string password)
    {
        if (UnlockHash.Length == 0 || UnlockSalt.Length == 0)
            return false;

        var computed = Rfc2898DeriveBytes.Pbkdf2(
            Encoding.UTF8.GetBytes(login.Trim() + "\n" + password),
            UnlockSalt,
            UnlockIterations,
            HashAlgorithmName.SHA256,
            UnlockHash.Length);
        return CryptographicOperations.FixedTimeEquals(computed, UnlockHash);
    }
}
