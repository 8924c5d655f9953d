using Detour.Models.App;

namespace Detour.Services.App;

public interface IThemeService
{
    void ApplySavedTheme();

    void ApplyTheme(AppTheme theme, bool persist = true);
}
