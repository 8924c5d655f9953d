namespace Detour.Services.App;

public interface IWindowsAutostartService
{
    bool IsEnabled();

    void SetEnabled(bool enabled, string[]? arguments = null);
}
