using Detour.Models.Zapret;

namespace Detour.Services.Zapret;

/// <summary>
/// Both modes live in the bundle's own files, so they take effect on the next winws start:
/// utils/game_filter.enabled holds "all", "tcp" or "udp" (no file: disabled), and for the IP-set
/// modes None and Any the real lists/ipset-all.txt is kept aside as ipset-all.txt.backup.
/// </summary>
public sealed class ZapretSettingsService(IZapretPaths paths) : IZapretSettingsService
{
    /// <summary>
    /// A documentation-only address (TEST-NET-3) that no real traffic goes to, so an IP set holding
    /// only it matches nothing. An empty IP set matches every address.
    /// </summary>
    private const string NoMatchEntry = "203.0.113.113/32";

    public GameFilterMode GetGameFilterMode()
    {
        if (!File.Exists(paths.GameFilterFlagFile))
            return GameFilterMode.Disabled;

        return File.ReadAllText(paths.GameFilterFlagFile).Trim().ToLowerInvariant() switch
        {
            "tcp" => GameFilterMode.TcpOnly,
            "udp" => GameFilterMode.UdpOnly,
            _ => GameFilterMode.TcpAndUdp
        };
    }

    public void SetGameFilterMode(GameFilterMode mode)
    {
        if (mode == GameFilterMode.Disabled)
        {
            File.Delete(paths.GameFilterFlagFile);
            return;
        }

        Directory.CreateDirectory(paths.UtilsDirectory);
        File.WriteAllText(paths.GameFilterFlagFile, mode switch
        {
            GameFilterMode.TcpOnly => "tcp",
            GameFilterMode.UdpOnly => "udp",
            _ => "all"
        });
    }

    public IpsetFilterMode GetIpsetMode()
    {
        if (!File.Exists(paths.IpsetBackupFile))
            return IpsetFilterMode.Loaded;

        return File.Exists(paths.IpsetAllFile) && File.ReadAllText(paths.IpsetAllFile).Trim().Length == 0
            ? IpsetFilterMode.Any
            : IpsetFilterMode.None;
    }

    public void SetIpsetMode(IpsetFilterMode mode)
    {
        Directory.CreateDirectory(paths.ListsDirectory);
        if (mode == IpsetFilterMode.Loaded)
        {
            if (File.Exists(paths.IpsetBackupFile))
                File.Move(paths.IpsetBackupFile, paths.IpsetAllFile, overwrite: true);
            return;
        }

        // The real list is moved aside only once, so switching between None and Any keeps it.
        if (!File.Exists(paths.IpsetBackupFile))
        {
            if (File.Exists(paths.IpsetAllFile))
                File.Move(paths.IpsetAllFile, paths.IpsetBackupFile);
            else
                File.WriteAllText(paths.IpsetBackupFile, string.Empty);
        }

        File.WriteAllText(paths.IpsetAllFile, mode == IpsetFilterMode.None ? NoMatchEntry : string.Empty);
    }
}
