using System.Security.Cryptography;
using System.Text.Json;

namespace Detour.Services.Zapret;

/// <summary>
/// Copies the bundle beside the exe (BundledRoot) into the data folder (DataRoot), where winws and
/// every list are read from. A file already in the data folder is replaced only while it still
/// holds what an earlier bootstrap copied there (its hash is kept in a manifest), so a newer bundle
/// updates it, but a file the user, the filter modes or the remote sync changed is kept.
/// </summary>
public sealed class ZapretBootstrapService(
    IZapretPaths paths,
    IZapretUserExcludeListService userExcludeList) : IZapretBootstrapService
{
    private const string ManifestFileName = "bundle-manifest.json";
    private readonly object _sync = new();
    private bool _initialized;

    public void EnsureInitialized()
    {
        lock (_sync)
        {
            if (_initialized)
                return;

            try
            {
                _initialized = CopyBundle();
                // Settings hold the user's exclusion list; a fresh data folder gets its file back.
                userExcludeList.EnsureImportedFromFile();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
            {
                // Start-up goes on; preflight reports the files as not prepared and retries.
            }
        }
    }

    /// <summary>
    /// False when some file could not be written, e.g. bin/winws.exe held by a running winws; the
    /// next call tries again.
    /// </summary>
    private bool CopyBundle()
    {
        Directory.CreateDirectory(paths.BinDirectory);
        Directory.CreateDirectory(paths.ListsDirectory);
        Directory.CreateDirectory(paths.UtilsDirectory);
        if (!Directory.Exists(paths.BundledRoot))
            return false;

        var manifestPath = Path.Combine(paths.DataRoot, ManifestFileName);
        var manifest = File.Exists(manifestPath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(manifestPath)) ?? new()
            : new Dictionary<string, string>();
        var complete = true;

        foreach (var source in Directory.EnumerateFiles(paths.BundledRoot, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(paths.BundledRoot, source);
            var target = Path.Combine(paths.DataRoot, relative);
            var bundledHash = Hash(source);
            if (File.Exists(target))
            {
                var currentHash = Hash(target);
                if (currentHash == bundledHash)
                {
                    manifest[relative] = bundledHash;
                    continue;
                }

                if (!manifest.TryGetValue(relative, out var copiedHash) || copiedHash != currentHash)
                    continue;
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(source, target, overwrite: true);
                manifest[relative] = bundledHash;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                complete = false;
            }
        }

        File.WriteAllText(manifestPath, JsonSerializer.Serialize(manifest));
        return complete;
    }

    private static string Hash(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream));
    }
}
