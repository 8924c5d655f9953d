using Detour.Core.Localization;
using Detour.Models.App;

namespace Detour.Services.App;

/// <summary>
/// Holds the catalog of the current language. LocalizationCatalog hands out shared instances, so
/// they are only swapped, never changed. Both callers, start-up and the Settings page, run on the UI
/// thread, so LanguageChanged is raised there.
/// </summary>
public sealed class LocalizationService(IAppSettingsService settingsService) : ILocalizationService
{
    public LocalizedStrings Strings { get; private set; } = LocalizationCatalog.ForLanguage(AppLanguage.English);

    public AppLanguage CurrentLanguage { get; private set; } = AppLanguage.English;

    public event EventHandler? LanguageChanged;

    public void ApplySavedLanguage() => Apply(settingsService.Get().Language);

    public void SetLanguage(AppLanguage language)
    {
        settingsService.Update(s => s.Language = language);
        Apply(language);
    }

    private void Apply(AppLanguage language)
    {
        CurrentLanguage = language;
        Strings = LocalizationCatalog.ForLanguage(language);
        LocalizationServiceHolder.Initialize(this);
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }
}
