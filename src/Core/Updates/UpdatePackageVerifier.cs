/*
 * Checks an update download: its URL must be absolute HTTPS on the allowed host, and its bytes
 * must match the expected SHA-256 and carry an RSA-PSS signature over version, hash and URL.
 * Failures return false with a message in error instead of throwing.
 */
using System.Security.Cryptography;
using System.Text;

namespace Detour.Core.Updates;

public static class UpdatePackageVerifier
{
    /// <summary>
    /// Returns false for blank or relative input; only the host of allowedBaseUrl is compared,
    /// case-insensitively, so its scheme, port and path do not restrict url.
    /// </summary>
    public static bool IsAllowedDownloadUrl(string url, string allowedBaseUrl)
    {
        if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(allowedBaseUrl))
            return false;
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || !Uri.TryCreate(allowedBaseUrl, UriKind.Absolute, out var baseUri))
            return false;
        if (!string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            return false;
        return string.Equals(uri.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase);
    }

    public static bool TryVerifyPackage(
        byte[] packageBytes,
        string version,
        string packageUrl,
        string expectedSha256Hex,
        string signatureBase64,
        string publicKeyPem,
        out string? error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(expectedSha256Hex)
            || string.IsNullOrWhiteSpace(signatureBase64))
        {
            error = "Update manifest is missing packageSha256/signature.";
            return false;
        }

        // SHA-256 output is exactly 32 bytes, the size of this stack buffer.
        Span<byte> hash = stackalloc byte[32];
        if (!SHA256.TryHashData(packageBytes, hash, out _))
        {
            error = "Failed to hash update package.";
            return false;
        }

        // ToHexString yields uppercase hex and the comparison ignores case, so a lowercase
        // manifest hash still matches.
        var actualHex = Convert.ToHexString(hash);
        if (!string.Equals(actualHex, expectedSha256Hex.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            error = "Update package SHA-256 mismatch.";
            return false;
        }

        byte[] signature;
        try
        {
            signature = Convert.FromBase64String(signatureBase64.Trim());
        }
        catch
        {
            error = "Update signature is not valid Base64.";
            return false;
        }

        // Uses the computed hash, which equals the expected one once the check above has passed.
        var signPayload = BuildSignPayload(version.Trim(), actualHex, packageUrl.Trim());
        try
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(publicKeyPem);
            if (!rsa.VerifyData(
                    signPayload,
                    signature,
                    HashAlgorithmName.SHA256,
                    RSASignaturePadding.Pss))
            {
                error = "Update signature verification failed.";
                return false;
            }
        }
        catch (Exception ex)
        {
            error = "Update signature verification error: " + ex.Message;
            return false;
        }

        return true;
    }

    public static byte[] BuildSignPayload(string version, string sha256Hex, string packageUrl) =>
        Encoding.UTF8.GetBytes($"{version}\n{sha256Hex.ToUpperInvariant()}\n{packageUrl}");

}
