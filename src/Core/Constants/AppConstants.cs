namespace Detour.Core.Constants;

public static class AppConstants
{
    /// <summary>
    /// The product's earlier name, still used by old installs for their data folder and autostart value.
    /// </summary>
    public static readonly string[] LegacyAppDataNames = ["ClearPath"];
}
