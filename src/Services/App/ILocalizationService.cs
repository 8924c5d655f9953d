using Detour.Core.Localization;
using Detour.Models.App;

namespace Detour.Services.App;

public interface ILocalizationService
{
    LocalizedStrings Strings { get; }

    AppLanguage CurrentLanguage { get; }

    /// <summary>
    /// Raised on the caller's thread after Strings has switched.
    /// </summary>
    event EventHandler? LanguageChanged;

    void ApplySavedLanguage();

    /// <summary>
    /// Saves the language to settings and switches the text at once.
    /// </summary>
    void SetLanguage(AppLanguage language);
}
