namespace Detour.Services.App;

/// <summary>
/// The hidden way into developer mode: repeated clicks on the version text in Settings.
/// </summary>
public interface IDeveloperUnlockService
{
    /// <summary>Counts one click; every fifth opens the unlock dialog, or says it is already open.</summary>
    void RegisterVersionClick();
}
