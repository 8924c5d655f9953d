namespace Detour.Core.Constants;

/// <summary>
/// The per-user data folder, %APPDATA%\Detour (settings.json, licence files, logs). Read anew on every
/// access and not created here: callers create it where they write.
/// </summary>
public static class AppDataPaths
{
    public static string Root =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppIdentity.Name);
}
