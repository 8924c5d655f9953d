namespace Detour.Services.Zapret;

/// <summary>
/// BundledRoot is the Zapret folder beside the executable; every other path is under DataRoot.
/// </summary>
public interface IZapretPaths
{
    string BundledRoot { get; }

    string DataRoot { get; }

    string BinDirectory { get; }

    string ListsDirectory { get; }

    string StrategiesCatalogFile { get; }

    string UtilsDirectory { get; }

    string WinWsExecutable { get; }

    string GameFilterFlagFile { get; }

    string IpsetAllFile { get; }

    string IpsetBackupFile { get; }

    string ListExcludeUserFile { get; }

    /// <summary>
    /// Only bin and winws.exe are required; missing lists or driver files still count as valid.
    /// </summary>
    bool IsValidInstallation { get; }
}
