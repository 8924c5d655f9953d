/*
 * Holds the process-wide localization service set by Initialize; until it is set, it falls back to
 * the Russian catalog and language.
 */
using Detour.Models.App;
using Detour.Services.App;

namespace Detour.Core.Localization;

internal static class LocalizationServiceHolder
{
    private static ILocalizationService? _service;

    public static LocalizedStrings Strings => _service?.Strings ?? LocalizationCatalog.Russian;

    public static AppLanguage Language => _service?.CurrentLanguage ?? AppLanguage.Russian;

    public static void Initialize(ILocalizationService service) => _service = service;
}
