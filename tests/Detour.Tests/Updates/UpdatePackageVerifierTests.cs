/*
 * Exercises UpdatePackageVerifier directly, without a server: the SHA-256 check on a package
 * changed after hashing, and which download URLs are accepted for a given server base.
 */
using System.Security.Cryptography;
using Detour.Core.Updates;

namespace Detour.Tests.Updates;

public sealed class UpdatePackageVerifierTests
{
    private const string PackageUrl = "https://updates.example.test/detour-1.6.0.zip";

    /// <summary>A package signed by another key is refused in AppUpdateServiceTests, through the service.</summary>
    [Fact]
    public void TamperedPackageIsRefused()
    {
        var package = RandomNumberGenerator.GetBytes(256);
        var hash = Convert.ToHexString(SHA256.HashData(package));
        package[0] ^= 0xFF;

        Assert.False(UpdatePackageVerifier.TryVerifyPackage(
            package, "1.6.0", PackageUrl, hash, "c2lnbmF0dXJl", UpdateSigningPublicKey.Pem, out var error));
        Assert.Contains("SHA-256 mismatch", error);
    }

    /// <summary>
    /// Accepted: an https URL on the same host, even with different letter case, port and path.
    /// Refused: plain http, a subdomain and a relative URL.
    /// </summary>
    [Theory]
    [InlineData("https://UPDATES.example.test:8443/other/pkg.zip", true)]
    [InlineData("http://updates.example.test/pkg.zip", false)]
    [InlineData("https://cdn.updates.example.test/pkg.zip", false)]
    [InlineData("/relative/pkg.zip", false)]
    public void DownloadsComeOnlyFromTheServerHostOverHttps(string url, bool allowed)
    {
        Assert.Equal(allowed, UpdatePackageVerifier.IsAllowedDownloadUrl(url, "https://updates.example.test/"));
    }
}
