/*
 * Tests the update check and apply path against the shared licence server stub, which
 * TestLicenseServer has already put behind DETOUR_SERVER_URL. The test writes a manifest and
 * package into the stub's updates folder, and AppUpdateService then fetches them over https. The
 * package, and then an installer, are signed with a freshly made RSA key, so the verifier refuses
 * both. A second test reaches the private version normaliser by reflection.
 */
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using Detour.Core;
using Detour.Core.Updates;
using Detour.Services.App;
using Detour.Tests.TestSupport;

namespace Detour.Tests.Updates;

/// <summary>
/// The check and download that the update window and Settings run, against the update server
/// stand-in over https.
/// </summary>
public sealed class AppUpdateServiceTests
{
    [Fact]
    public async Task NewerVersionIsReportedAndAPackageSignedByAnotherKeyIsRefused()
    {
        // The folder where a pending-update.json would be recorded; the end of the first part
        // checks that none was.
        using var data = new TestDataFolder();
        var server = TestLicenseServer.Server;
        var package = BuildPackage();
        // The payload signed below is built from the version, the hash and this exact URL, which
        // must also be the manifest's packageUrl.
        var packageUrl = server.BaseUrl + "/updates/Detour-99.0.0.zip";
        // Upper-case hex of the real package's SHA-256, so the hash check passes and only the
        // signature can fail.
        var hash = Convert.ToHexString(SHA256.HashData(package));
        using var foreignKey = RSA.Create(2048);
        // SHA-256 with PSS padding, correct in every respect except the key, which isolates the
        // failure to the signing key.
        var signature = Convert.ToBase64String(foreignKey.SignData(
            UpdatePackageVerifier.BuildSignPayload("99.0.0", hash, packageUrl), HashAlgorithmName.SHA256, RSASignaturePadding.Pss));
        await File.WriteAllBytesAsync(Path.Combine(server.UpdatesFolder, "Detour-99.0.0.zip"), package);
        // The manifest says "v99.0.0" while the check reports "99.0.0", so the leading v is
        // dropped.
        await File.WriteAllTextAsync(Path.Combine(server.UpdatesFolder, "manifest.json"), JsonSerializer.Serialize(
            new { version = "v99.0.0", packageUrl, packageSha256 = hash, signature }));
        var updates = new AppUpdateService();

        var check = await updates.CheckForUpdatesAsync();

        // check.Message serves as the failure text if no update is seen.
        Assert.True(check.UpdateAvailable, check.Message);
        Assert.Equal("99.0.0", check.LatestVersion);
        Assert.Equal(packageUrl, check.PackageUrl);

        // A null progress callback and a default cancellation token, with the version, hash and
        // signature passed through as the check returned them.
        var result = await updates.DownloadAndApplyUpdateAsync(
            check.PackageUrl, check.DownloadUrl, null, default, check.LatestVersion, check.PackageSha256, check.Signature);

        Assert.False(result.Success);
        Assert.Contains("signature verification failed", result.Message);
        // A refused package leaves no pending-update record behind.
        Assert.False(File.Exists(Path.Combine(data.Root, "pending-update.json")));

        // With no package, the installer is held to the same hash and signature before it runs.
        var installerUrl = server.BaseUrl + "/updates/Detour-setup.exe";
        // The same bytes and hash are reused, so once more only the foreign signature is wrong.
        await File.WriteAllBytesAsync(Path.Combine(server.UpdatesFolder, "Detour-setup.exe"), package);
        var installerSignature = Convert.ToBase64String(foreignKey.SignData(
            UpdatePackageVerifier.BuildSignPayload("99.0.0", hash, installerUrl), HashAlgorithmName.SHA256, RSASignaturePadding.Pss));

        // With a null package URL, installerUrl is the only download.
        var installer = await updates.DownloadAndApplyUpdateAsync(null, installerUrl, null, default, "99.0.0", hash, installerSignature);

        Assert.False(installer.Success);
        Assert.Contains("signature verification failed", installer.Message);
        // A call that gives no hash or signature is refused with a message naming both fields.
        Assert.Contains("packageSha256/signature", (await updates.DownloadAndApplyUpdateAsync(null, installerUrl)).Message);
    }

    /// <summary>
    /// "1.2" is padded to three parts; "v1.8.38+abc" loses both the leading v and the build
    /// metadata after '+'.
    /// </summary>
    [Theory]
    [InlineData("1.2", "1.2.0")]
    [InlineData("v1.8.38+abc", "1.8.38")]
    public void VersionsAreWrittenWithThreeParts(string informational, string version)
    {
        // The null-forgiving operator makes the test fail here if the private method is renamed or
        // made non-static.
        var normalize = typeof(AppVersion).GetMethod("NormalizeVersion", BindingFlags.NonPublic | BindingFlags.Static)!;

        Assert.Equal(version, normalize.Invoke(null, [informational]));
    }

    private static byte[] BuildPackage()
    {
        // The inner using disposes the archive before ToArray, which is when ZipArchive writes its
        // central directory; without that, the bytes would not be a complete zip.
        using var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (var name in new[] { "Detour.exe", "Detour.dll" })
            {
                using var entry = zip.CreateEntry(name).Open();
                // Only the entry names matter; the content is placeholder bytes.
                entry.Write("not a program"u8);
            }
        }

        return stream.ToArray();
    }
}
