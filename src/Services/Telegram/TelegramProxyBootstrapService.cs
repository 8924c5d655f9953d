using Detour.Services.App;

namespace Detour.Services.Telegram;

/// <summary>
/// Gives a fresh install its proxy secret and port at start-up, so the tray and auto-start use
/// the same values the Telegram page later shows.
/// </summary>
public sealed class TelegramProxyBootstrapService : ITelegramProxyBootstrapService
{
    private readonly IAppSettingsService _settingsService;
    private readonly ITelegramProxyHostService _hostService;

    public TelegramProxyBootstrapService(IAppSettingsService settingsService, ITelegramProxyHostService hostService)
    {
        _settingsService = settingsService;
        _hostService = hostService;
    }

    public void EnsureInitialized()
    {
        try
        {
            var stored = _settingsService.Get();
            if (!string.IsNullOrWhiteSpace(stored.TelegramProxySecret) && stored.TelegramProxyPort != 0)
            {
                return;
            }

            // Filled into the cached settings rather than saving the copy, which would drop a
            // change the UI thread makes meanwhile.
            var ensured = TelegramProxyLinkService.EnsureTelegramSettings(stored);
            _settingsService.Update(s =>
            {
                s.TelegramProxySecret = ensured.TelegramProxySecret;
                s.TelegramProxyPort = ensured.TelegramProxyPort;
            });
        }
        catch (Exception ex)
        {
            // A throw here would skip the auto-starts that follow at start-up.
            _hostService.AppendLog($"[Detour] {ex.Message}");
        }
    }
}
