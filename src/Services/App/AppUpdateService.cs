using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Detour.Core;
using Detour.Core.Constants;
using Detour.Core.Localization;
using Detour.Core.Updates;
using Detour.Infrastructure;
using Detour.Models.App;
using IoPath = System.IO.Path;

namespace Detour.Services.App;

public sealed class AppUpdateService : IAppUpdateService
{
    private static readonly HttpClient HttpClient = new()
    {
        DefaultRequestHeaders = { { "User-Agent", "Detour-UpdateChecker" } }
    };

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        WriteIndented = true,
    };

    private static string PendingUpdatePath =>
        IoPath.Combine(AppDataPaths.Root, "pending-update.json");

    public async Task<UpdateCheckResult> CheckForUpdatesAsync(CancellationToken cancellationToken = default)
    {
        var current = AppVersion.Version;

        if (!string.IsNullOrWhiteSpace(ServerConstants.UpdateManifestUrl))
        {
            return await CheckManifestAsync(current, ServerConstants.UpdateManifestUrl, cancellationToken)
                .ConfigureAwait(false);
        }

        if (!string.IsNullOrWhiteSpace(ServerConstants.GitHubOwner)
            && !string.IsNullOrWhiteSpace(ServerConstants.GitHubRepo))
        {
            var releaseApiUrl =
                $"https://api.github.com/repos/{ServerConstants.GitHubOwner}/{ServerConstants.GitHubRepo}/releases/latest";

            return await CheckGitHubAsync(current, releaseApiUrl, cancellationToken).ConfigureAwait(false);
        }

        return new UpdateCheckResult(
            false,
            current,
            null,
            null,
            null,
            string.Format(AppCopy.Update.NotConfigured, AppCopy.Update.ManualDownloadHint),
            null,
            null);
    }

    private static async Task<UpdateCheckResult> CheckManifestAsync(
        string current,
        string manifestUrl,
        CancellationToken cancellationToken)
    {
        try
        {
            if (!UpdatePackageVerifier.IsAllowedDownloadUrl(manifestUrl, ServerConstants.UpdateServerOrigin))
            {
                return new UpdateCheckResult(false, current, null, null, null,
                    string.Format(AppCopy.Update.CheckFailed, "Manifest host is not allowlisted."), null, null);
            }

            var bustedUrl = manifestUrl.Contains('?', StringComparison.Ordinal)
                ? $"{manifestUrl}&t={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}"
                : $"{manifestUrl}?t={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";

            using var response = await HttpClient.GetAsync(bustedUrl, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            var manifest = await JsonSerializer.DeserializeAsync<UpdateManifest>(stream, JsonOptions, cancellationToken)
                .ConfigureAwait(false);

            var remote = manifest?.Version?.TrimStart('v', 'V');
            var packageUrl = manifest?.PackageUrl;
            var downloadUrl = manifest?.DownloadUrl ?? manifest?.ReleasePageUrl;

            if (string.IsNullOrWhiteSpace(remote))
            {
                return new UpdateCheckResult(
                    false,
                    current,
                    null,
                    packageUrl,
                    downloadUrl,
                    AppCopy.Update.VersionReadFailed,
                    null,
                    null);
            }

            if (!string.IsNullOrWhiteSpace(packageUrl)
                && !UpdatePackageVerifier.IsAllowedDownloadUrl(packageUrl, ServerConstants.UpdateServerOrigin))
            {
                return new UpdateCheckResult(false, current, remote, null, downloadUrl,
                    string.Format(AppCopy.Update.CheckFailed, "packageUrl host is not allowlisted."), null, null);
            }

            if (!string.IsNullOrWhiteSpace(downloadUrl)
                && !UpdatePackageVerifier.IsAllowedDownloadUrl(downloadUrl, ServerConstants.UpdateServerOrigin))
            {
                downloadUrl = null;
            }

            var isNew = IsNewer(remote, current);
            var message = isNew
                ? string.Format(AppCopy.Update.UpdateAvailable, remote, current)
                : string.Format(AppCopy.Update.UpToDate, current);

            return new UpdateCheckResult(
                isNew,
                current,
                remote,
                packageUrl,
                downloadUrl,
                message,
                manifest?.PackageSha256,
                manifest?.Signature);
        }
        catch (Exception ex)
        {
            return new UpdateCheckResult(false, current, null, null, null,
                string.Format(AppCopy.Update.CheckFailed, ex.Message), null, null);
        }
    }

    private static async Task<UpdateCheckResult> CheckGitHubAsync(
        string current,
        string releaseApiUrl,
        CancellationToken cancellationToken)
    {
        try
        {
            using var response = await HttpClient.GetAsync(releaseApiUrl, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            var tag = doc.RootElement.GetProperty("tag_name").GetString()?.TrimStart('v', 'V');
            var htmlUrl = doc.RootElement.GetProperty("html_url").GetString();

            if (string.IsNullOrWhiteSpace(tag))
            {
                return new UpdateCheckResult(false, current, null, null, htmlUrl,
                    AppCopy.Update.VersionReadFailed, null, null);
            }

            var isNew = IsNewer(tag, current);
            var message = isNew
                ? string.Format(AppCopy.Update.UpdateAvailable, tag, current)
                : string.Format(AppCopy.Update.UpToDate, current);

            return new UpdateCheckResult(isNew, current, tag, null, htmlUrl, message, null, null);
        }
        catch (Exception ex)
        {
            return new UpdateCheckResult(false, current, null, null, null,
                string.Format(AppCopy.Update.CheckFailed, ex.Message), null, null);
        }
    }

    public async Task<UpdateDownloadResult> DownloadAndApplyUpdateAsync(
        string? packageUrl,
        string? installerUrl,
        IProgress<int>? progress = null,
        CancellationToken cancellationToken = default,
        string? expectedVersion = null,
        string? packageSha256 = null,
        string? signature = null)
    {
        if (!string.IsNullOrWhiteSpace(packageUrl))
        {
            return await ApplyPackageUpdateAsync(
                    packageUrl,
                    expectedVersion ?? AppVersion.Version,
                    packageSha256,
                    signature,
                    progress,
                    cancellationToken)
                .ConfigureAwait(false);
        }

        if (!string.IsNullOrWhiteSpace(installerUrl))
        {
            return await DownloadAndLaunchInstallerAsync(
                    installerUrl,
                    expectedVersion ?? AppVersion.Version,
                    packageSha256,
                    signature,
                    progress,
                    cancellationToken)
                .ConfigureAwait(false);
        }

        return new UpdateDownloadResult(false, AppCopy.Update.NoPackageOrInstaller);
    }

    private async Task<UpdateDownloadResult> ApplyPackageUpdateAsync(
        string packageUrl,
        string expectedVersion,
        string? packageSha256,
        string? signature,
        IProgress<int>? progress,
        CancellationToken cancellationToken)
    {
        var tempRoot = IoPath.Combine(IoPath.GetTempPath(), "Detour", "updates", Guid.NewGuid().ToString("N"));
        var zipPath = IoPath.Combine(tempRoot, "package.zip");
        var stagingDir = IoPath.Combine(tempRoot, "staging");
        var launched = false;

        try
        {
            if (!UpdatePackageVerifier.IsAllowedDownloadUrl(packageUrl, ServerConstants.UpdateServerOrigin))
            {
                return new UpdateDownloadResult(false,
                    string.Format(AppCopy.Update.ApplyFailed, "packageUrl host is not allowlisted."));
            }

            if (string.IsNullOrWhiteSpace(packageSha256))
            {
                return new UpdateDownloadResult(false,
                    string.Format(AppCopy.Update.ApplyFailed, "packageSha256 is required."));
            }

            if (UpdateSigningPublicKey.IsConfigured && string.IsNullOrWhiteSpace(signature))
            {
                return new UpdateDownloadResult(false,
                    string.Format(AppCopy.Update.ApplyFailed, "Update signature is required."));
            }

            Directory.CreateDirectory(stagingDir);
            await DownloadFileAsync(packageUrl, zipPath, progress, cancellationToken, 85)
                .ConfigureAwait(false);

            progress?.Report(88);
            var packageBytes = await File.ReadAllBytesAsync(zipPath, cancellationToken).ConfigureAwait(false);

            if (UpdateSigningPublicKey.IsConfigured)
            {
                if (!UpdatePackageVerifier.TryVerifyPackage(
                        packageBytes,
                        expectedVersion,
                        packageUrl,
                        packageSha256,
                        signature,
                        UpdateSigningPublicKey.Pem,
                        out var verifyError))
                {
                    return new UpdateDownloadResult(false,
                        string.Format(AppCopy.Update.ApplyFailed, verifyError ?? "Integrity check failed."));
                }
            }
            else
            {
                var computedSha = System.Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(packageBytes));
                if (!string.Equals(computedSha, packageSha256.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return new UpdateDownloadResult(false,
                        string.Format(AppCopy.Update.ApplyFailed, "Update package SHA-256 mismatch."));
                }
            }

            progress?.Report(90);
            System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, stagingDir, overwriteFiles: true);

            var payloadDir = ResolvePayloadDirectory(stagingDir);
            var targetDir = AppContext.BaseDirectory.TrimEnd(
                IoPath.DirectorySeparatorChar,
                IoPath.AltDirectorySeparatorChar);

            WritePendingUpdate(new PendingUpdateInfo(
                payloadDir,
                targetDir,
                expectedVersion,
                Attempt: 0));

            progress?.Report(95);
            AppUpdateApplier.Launch(payloadDir, targetDir, Environment.ProcessId, expectedVersion);
            launched = true;

            return new UpdateDownloadResult(true, AppCopy.Update.ApplyComplete);
        }
        catch (Exception ex)
        {
            return new UpdateDownloadResult(false, string.Format(AppCopy.Update.ApplyFailed, ex.Message));
        }
        finally
        {
            // The update script copies from the staging folder; a failed attempt leaves nothing behind.
            if (!launched)
            {
                TryDeleteDirectory(tempRoot);
            }
        }
    }

    private static string ResolvePayloadDirectory(string stagingDir)
    {
        if (File.Exists(IoPath.Combine(stagingDir, "Detour.exe")))
        {
            return stagingDir;
        }

        foreach (var subDir in Directory.GetDirectories(stagingDir))
        {
            if (File.Exists(IoPath.Combine(subDir, "Detour.exe")))
            {
                return subDir;
            }
        }

        throw new InvalidOperationException(AppCopy.Update.InvalidPackage);
    }

    private async Task<UpdateDownloadResult> DownloadAndLaunchInstallerAsync(
        string downloadUrl,
        string expectedVersion,
        string? packageSha256,
        string? signature,
        IProgress<int>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var tempRoot = IoPath.Combine(IoPath.GetTempPath(), "Detour", "updates", Guid.NewGuid().ToString("N"));
        var launched = false;
        try
        {
            if (!UpdatePackageVerifier.IsAllowedDownloadUrl(downloadUrl, ServerConstants.UpdateServerOrigin))
            {
                return new UpdateDownloadResult(false,
                    string.Format(AppCopy.Update.DownloadFailed, "downloadUrl host is not allowlisted."));
            }

            Directory.CreateDirectory(tempRoot);
            var targetPath = IoPath.Combine(tempRoot, "Detour-setup.exe");

            await DownloadFileAsync(downloadUrl, targetPath, progress, cancellationToken, 100)
                .ConfigureAwait(false);

            // The installer is run only with the manifest's hash and a signature of this key, as a package is.
            var installerBytes = await File.ReadAllBytesAsync(targetPath, cancellationToken).ConfigureAwait(false);
            if (!UpdatePackageVerifier.TryVerifyPackage(
                    installerBytes,
                    expectedVersion,
                    downloadUrl,
                    packageSha256 ?? string.Empty,
                    signature ?? string.Empty,
                    UpdateSigningPublicKey.Pem,
                    out var verifyError))
            {
                return new UpdateDownloadResult(false,
                    string.Format(AppCopy.Update.DownloadFailed, verifyError ?? "Integrity check failed."));
            }

            AppUpdateApplier.LaunchInstaller(targetPath, Environment.ProcessId);
            launched = true;
            return new UpdateDownloadResult(true, AppCopy.Update.DownloadComplete);
        }
        catch (Exception ex)
        {
            return new UpdateDownloadResult(false, string.Format(AppCopy.Update.DownloadFailed, ex.Message));
        }
        finally
        {
            if (!launched)
            {
                TryDeleteDirectory(tempRoot);
            }
        }
    }

    private static async Task DownloadFileAsync(
        string url,
        string targetPath,
        IProgress<int>? progress,
        CancellationToken cancellationToken,
        int maxPercent)
    {
        var bustedUrl = url.Contains('?', StringComparison.Ordinal)
            ? $"{url}&t={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}"
            : $"{url}?t={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";

        using var response = await HttpClient.GetAsync(bustedUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var totalBytes = response.Content.Headers.ContentLength;
        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        await using var target = new FileStream(
            targetPath,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            bufferSize: 81920,
            FileOptions.Asynchronous | FileOptions.SequentialScan);

        var buffer = new byte[81920];
        long downloaded = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
            downloaded += read;

            if (totalBytes is > 0 && progress is not null)
            {
                var percent = (int)(downloaded * maxPercent / totalBytes.Value);
                progress.Report(percent);
            }
        }

        await target.FlushAsync(cancellationToken).ConfigureAwait(false);
        progress?.Report(maxPercent);
    }

    private static bool IsNewer(string remote, string local)
    {
        if (Version.TryParse(NormalizeVersion(remote), out var remoteVer)
            && Version.TryParse(NormalizeVersion(local), out var localVer))
        {
            return remoteVer > localVer;
        }

        return !string.Equals(remote, local, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// <see cref="AppVersion.Version"/> can include semver build metadata (<c>1.0.0+1</c>);
    /// manifest reports <c>1.0.0</c>. Strip metadata so index and running process stay aligned.
    /// </summary>
    private static string NormalizeVersion(string value)
    {
        var metadataStart = value.IndexOf('+');
        if (metadataStart >= 0)
        {
            value = value[..metadataStart];
        }

        return value.TrimStart('v', 'V');
    }

    /// <summary>
    /// Clears a failed or stale swap pending. Successful apply clears pending when the new process starts.
    /// </summary>
    public static void NormalizePendingUpdateState()
    {
        if (!File.Exists(PendingUpdatePath))
        {
            return;
        }

        try
        {
            var pending = JsonSerializer.Deserialize<PendingUpdateInfo>(
                File.ReadAllText(PendingUpdatePath),
                JsonOptions);

            if (pending is null)
            {
                File.Delete(PendingUpdatePath);
                return;
            }

            if (string.Equals(AppVersion.Version, pending.ExpectedVersion, StringComparison.OrdinalIgnoreCase)
                || IsVersionAtLeast(AppVersion.Version, pending.ExpectedVersion)
                || !Directory.Exists(pending.SourceDir)
                || pending.Attempt >= 5)
            {
                File.Delete(PendingUpdatePath);
                TryDeleteDirectory(pending.SourceDir);
            }
        }
        catch
        {
            TryDeletePendingUpdate();
        }
    }

    /// <summary>Clears pending swap state after a successful update run.</summary>
    public static void ClearPendingUpdateIfApplied()
    {
        if (!File.Exists(PendingUpdatePath))
        {
            return;
        }

        try
        {
            var pending = JsonSerializer.Deserialize<PendingUpdateInfo>(
                File.ReadAllText(PendingUpdatePath),
                JsonOptions);

            if (pending is null)
            {
                File.Delete(PendingUpdatePath);
                return;
            }

            if (!string.Equals(
                    NormalizeVersion(AppVersion.Version),
                    NormalizeVersion(pending.ExpectedVersion),
                    StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            File.Delete(PendingUpdatePath);
            TryDeleteDirectory(pending.SourceDir);
        }
        catch
        {
            // Keep pending update file for external swap monitor.
        }
    }

    private static bool IsVersionAtLeast(string current, string expected)
    {
        if (Version.TryParse(NormalizeVersion(current), out var currentVer)
            && Version.TryParse(NormalizeVersion(expected), out var expectedVer))
        {
            return currentVer >= expectedVer;
        }

        return string.Compare(NormalizeVersion(current), NormalizeVersion(expected), StringComparison.OrdinalIgnoreCase)
               >= 0;
    }

    private static void TryDeletePendingUpdate()
    {
        try
        {
            if (File.Exists(PendingUpdatePath))
            {
                File.Delete(PendingUpdatePath);
            }
        }
        catch
        {
            // Ignore cleanup failures.
        }
    }

    private static void WritePendingUpdate(PendingUpdateInfo pending)
    {
        Directory.CreateDirectory(AppDataPaths.Root);
        File.WriteAllText(
            PendingUpdatePath,
            JsonSerializer.Serialize(pending, JsonOptions));
    }

    private static void TryDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch
        {
            // Ignore cleanup failures.
        }
    }
}
