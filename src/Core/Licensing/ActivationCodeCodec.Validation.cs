using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using Detour.Core.Localization;

namespace Detour.Core.Licensing;

/// <summary>
/// The validating half. Payload layout: byte 0 version, bytes 1-4 the machine hash (big-endian),
/// bytes 5-6 days (big-endian, 0xFFFF for lifetime), then for V3 byte 7 hours and byte 8 minutes;
/// the remaining bytes make each code unique. The version and machine checks come before the tag,
/// so a code of another format or computer gets its own message; only a matching tag accepts.
/// </summary>
public static partial class ActivationCodeCodec
{
    private const ushort LifetimeDays = 0xFFFF;

    public static bool TryValidate(string rawCode, uint currentMachineHash,
                                   [NotNullWhen(true)] out LicenseGrant? grant,
                                   [NotNullWhen(true)] out string? normalizedCode,
                                   [NotNullWhen(false)] out string? errorMessage)
    {
        grant = null;
        normalizedCode = null;
        if (string.IsNullOrWhiteSpace(rawCode))
        {
            errorMessage = AppCopy.License.EnterCode;
            return false;
        }

        var hex = ExtractPayloadHex(rawCode);
        if (hex.Length != HexLength || !TryHexToBytes(hex, out var blob) || blob.Length != BlobLength)
        {
            errorMessage = AppCopy.License.InvalidOrCorrupted;
            return false;
        }

        var version = blob[0];
        if (version is not (VersionV2 or VersionV3))
        {
            errorMessage = AppCopy.License.LegacyFormat;
            return false;
        }

        if (BinaryPrimitives.ReadUInt32BigEndian(blob.AsSpan(1, 4)) != currentMachineHash)
        {
            errorMessage = AppCopy.License.WrongMachine;
            return false;
        }

        var expected = Sign(blob.AsSpan(0, PayloadLength));
        if (!CryptographicOperations.FixedTimeEquals(expected.AsSpan(PayloadLength), blob.AsSpan(PayloadLength)))
        {
            errorMessage = AppCopy.License.InvalidOrCorrupted;
            return false;
        }

        var days = BinaryPrimitives.ReadUInt16BigEndian(blob.AsSpan(5, 2));
        var decoded = days == LifetimeDays
            ? LicenseGrant.Lifetime
            : LicenseGrant.FromComponents(days, version == VersionV3 ? blob[7] : 0, version == VersionV3 ? blob[8] : 0);
        try
        {
            decoded.Validate();
        }
        catch (InvalidOperationException)
        {
            errorMessage = AppCopy.License.InvalidOrCorrupted;
            return false;
        }

        grant = decoded;
        normalizedCode = Format(blob);
        errorMessage = null;
        return true;
    }
}
