using Detour.Models.App;

namespace Detour.Services.App;

/// <summary>
/// Get returns the cached settings; Save and Update replace the cache and write settings.json.
/// </summary>
public interface IAppSettingsService
{
    AppSettings Get();

    void Save(AppSettings settings);

    void Update(Action<AppSettings> configure);

    /// <summary>
    /// The settings as JSON with the Telegram proxy secret hidden.
    /// </summary>
    string ExportJsonForSupport();
}
