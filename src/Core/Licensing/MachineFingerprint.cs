using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Detour.Core.Licensing;

/// <summary>
/// This computer's identity for licensing: the first four bytes of SHA-256 over Windows' MachineGuid,
/// shown as XXXX-XXXX. Where the registry can't be read (not Windows), the machine name stands in.
/// </summary>
public static class MachineFingerprint
{
    private static readonly Lazy<uint> Hash = new(ComputeHash);

    public static uint CurrentHash => Hash.Value;

    public static string DisplayId => FormatHash(CurrentHash);

    public static string FormatHash(uint hash)
    {
        var hex = hash.ToString("X8", CultureInfo.InvariantCulture);
        return hex[..4] + "-" + hex[4..];
    }

    /// <summary>Accepts XXXX-XXXX in any case, with surrounding spaces.</summary>
    public static bool TryParseDisplayId(string? text, out uint hash)
    {
        hash = 0;
        var trimmed = text?.Trim() ?? string.Empty;
        return trimmed.Length == 9
               && trimmed[4] == '-'
               && uint.TryParse(trimmed[..4] + trimmed[5..], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out hash);
    }

    private static uint ComputeHash()
    {
        var identity = ReadMachineGuid() ?? Environment.MachineName;
        var digest = SHA256.HashData(Encoding.UTF8.GetBytes(identity.Trim().ToUpperInvariant()));
        return System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(digest);
    }

    private static string? ReadMachineGuid()
    {
        if (!OperatingSystem.IsWindows())
            return null;

        try
        {
            using var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            return key?.GetValue("MachineGuid") as string;
        }
        catch
        {
            return null;
        }
    }
}
