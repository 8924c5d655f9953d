using System.Security.Cryptography;
using Detour.Core.Updates;

namespace Detour.Tests.Updates;

public sealed class UpdatePackageVerifierTests
{
    private const string PackageUrl = "https://updates.example.test/detour-1.6.0.zip";

    [Fact]
    public void TamperedOrForeignSignedPackageIsRefused()
    {
        var package = RandomNumberGenerator.GetBytes(256);
        var hash = Convert.ToHexString(SHA256.HashData(package));
        using var foreignKey = RSA.Create(2048);
        var signature = Convert.ToBase64String(foreignKey.SignData(
            UpdatePackageVerifier.BuildSignPayload("1.6.0", hash, PackageUrl),
            HashAlgorithmName.SHA256,
            RSASignaturePadding.Pss));

        var tampered = (byte[])package.Clone();
        tampered[0] ^= 0xFF;
        Assert.False(UpdatePackageVerifier.TryVerifyPackage(
            tampered, "1.6.0", PackageUrl, hash, signature, UpdateSigningPublicKey.Pem, out var tamperedError));
        Assert.Contains("SHA-256 mismatch", tamperedError);

        Assert.False(UpdatePackageVerifier.TryVerifyPackage(
            package, "1.6.0", PackageUrl, hash, signature, UpdateSigningPublicKey.Pem, out var signatureError));
        Assert.Contains("signature verification failed", signatureError);
    }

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
