/*
 * Builds every working path the bypass uses under one data root, taken from the constants at
 * construction. The bundled root points at a Zapret folder under the application's base directory.
 * Each path property is recombined on every read. Nothing is created, and only IsValidInstallation
 * checks the disk, requiring both the bin folder and the winws executable inside it.
 */
using System.IO;
using Detour.Core.Constants;

namespace Detour.Services.Zapret;

public sealed class ZapretPaths : IZapretPaths
{
    public ZapretPaths()
    {
        BundledRoot = Path.Combine(AppContext.BaseDirectory, "Zapret");
        DataRoot = ZapretConstants.AppDataDirectory;
    }
    private string WorkingRoot => DataRoot;

    public string BundledRoot { get; }

    public string DataRoot { get; }

    public string BinDirectory => Path.Combine(WorkingRoot, "bin");

    public string ListsDirectory => Path.Combine(WorkingRoot, "lists");

    public string StrategiesCatalogFile => Path.Combine(WorkingRoot, "strategies.json");

    public string UtilsDirectory => Path.Combine(WorkingRoot, "utils");

    public string WinWsExecutable => Path.Combine(BinDirectory, "winws.exe");

    public string GameFilterFlagFile => Path.Combine(UtilsDirectory, "game_filter.enabled");

    public string IpsetAllFile => Path.Combine(ListsDirectory, "ipset-all.txt");

    public string IpsetBackupFile => Path.Combine(ListsDirectory, "ipset-all.txt.backup");

    public string ListExcludeUserFile => Path.Combine(ListsDirectory, "list-exclude-user.txt");

    public bool IsValidInstallation =>
        Directory.Exists(BinDirectory) &&
        File.Exists(WinWsExecutable);
}
