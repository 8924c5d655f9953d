/*
 * Checks that switching to Russian raises LanguageChanged once, updates the current language and
 * the static AppCopy text, and saves the choice.
 */
using Detour.Core.Localization;
using Detour.Models.App;
using Detour.Services.App;
using Detour.Tests.TestSupport;

namespace Detour.Tests.App;

public sealed class LocalizationTests
{
    [Fact]
    public void SwitchingLanguageRaisesLanguageChangedAndChangesAppCopy()
    {
        using var data = new TestDataFolder();
        var settings = new AppSettingsService();
        var localization = new LocalizationService(settings);
        localization.ApplySavedLanguage();
        var english = AppCopy.Nav.Settings;
        var raised = 0;
        localization.LanguageChanged += (_, _) => raised++;

        localization.SetLanguage(AppLanguage.Russian);

        Assert.Equal(1, raised);
        Assert.Equal(AppLanguage.Russian, localization.CurrentLanguage);
        Assert.NotEqual(english, AppCopy.Nav.Settings);
        // A new AppSettingsService reads the file, so this shows the language was persisted.
        Assert.Equal(AppLanguage.Russian, new AppSettingsService().Get().Language);
    }
}
