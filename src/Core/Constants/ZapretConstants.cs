namespace Detour.Core.Constants;

public static class ZapretConstants
{
    /// <summary>
    /// The working copy of the zapret bundle, laid out from the bundled files at start-up.
    /// </summary>
    public static string AppDataDirectory => Path.Combine(AppDataPaths.Root, "zapret");
}
