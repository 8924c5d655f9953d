/*
 * Builds and reads activation codes. Sign appends the first four bytes of an HMAC-SHA256 of the
 * payload, and Format prints the resulting 14-byte blob as the prefix plus seven dash-joined
 * groups of four hex digits. ExtractPayloadHex and TryHexToBytes turn pasted text back into bytes.
 * The int TryValidate overloads reduce a validated grant to a single number.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Detour.Core.Licensing;

public static partial class ActivationCodeCodec
{
    const byte VersionV2      = 2;
    const byte VersionV3      = 3;
    const string Prefix       = "CP9F";
    const int    PayloadLength   = 10;
    const int    BlobLength      = 14;
    const int    HexLength       = 28;
    const int    GroupCount      = 7;

    public static bool TryValidate(string rawCode, uint currentMachineHash,
                                   out int days, out string normalizedCode, out string errorMessage)
    {
        if (!TryValidate(rawCode, currentMachineHash,
                          out LicenseGrant grant, out normalizedCode, out errorMessage))
        {
            days = 0;
            return false;
        }
        // A lifetime grant yields 65,535. Days 30 with zero hours and minutes yields 30. Any
        // nonzero hour or minute yields TotalMinutes instead of a day count.
        days = grant.IsLifetime
            ? 65_535
            : grant.Hours == 0 && grant.Minutes == 0
                ? grant.Days
                : grant.TotalMinutes;
        return true;
    }

    public static bool TryValidate(string rawCode, uint currentMachineHash,
                                   out int days, out string normalizedCode)
    {
        return TryValidate(rawCode, currentMachineHash, out days, out normalizedCode, out _);
    }

    static byte[] Sign(ReadOnlySpan<byte> payload)
    {
        var blob = new byte[BlobLength];
        // A payload longer than ten bytes makes CopyTo throw. A shorter one leaves zero bytes
        // between its end and the tag, which always starts at offset ten.
        payload.CopyTo(blob);
        var tag  = HMACSHA256.HashData(LicenseSecret.Key, payload.ToArray());
        tag.AsSpan(0, 4).CopyTo(blob.AsSpan(PayloadLength));
        return blob;
    }

    /// <summary>Groups into 7x4 hex chunks with the "CP9F-" prefix (no padding).</summary>
    static string Format(ReadOnlySpan<byte> blob)
    {
        var hex = Convert.ToHexString(blob);
        return Prefix + "-" + string.Join('-',
            Enumerable.Range(0, GroupCount).Select(i => hex.Substring(i * 4, 4)));
    }

    static string ExtractPayloadHex(string rawCode)
    {
        // Zero-width space and BOM are mapped to NUL so that a single Replace removes them along
        // with any NUL already present. Upper-casing first lets a lower-case prefix match below.
        var trimmed = rawCode.Trim()
            .Replace('\u200b', '\0').Replace('\ufeff', '\0')
            .Replace("\0", "", StringComparison.Ordinal)
            .ToUpperInvariant();

        if (trimmed.StartsWith(Prefix, StringComparison.Ordinal))
        {
            trimmed = trimmed[Prefix.Length..].TrimStart('-', ' ', '_');
        }

        var sb = new StringBuilder();
        foreach (var c in trimmed)
        {
            // Dashes, spaces and every other non-hex character are dropped, so how the input is
            // grouped does not matter.
            if (c is (>= 'A' and <= 'F') or (>= '0' and <= '9'))
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    static bool TryHexToBytes(string hex, out byte[] bytes)
    {
        bytes = [];
        // FromHexString rejects odd lengths too, but only by throwing; this check returns false
        // without an exception.
        if (hex.Length % 2 != 0)
        {
            return false;
        }
        try
        {
            bytes = Convert.FromHexString(hex);
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
