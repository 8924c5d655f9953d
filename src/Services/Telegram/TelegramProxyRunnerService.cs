using Detour.Services.App;
using Detour.Services.Telegram.Proxy;

namespace Detour.Services.Telegram;

/// <summary>
/// Starts and stops the proxy with the saved settings. The DC list is read in the "dc:ip" form the
/// Telegram page shows, e.g. "2:149.154.167.220"; lines that do not parse are skipped.
/// </summary>
public sealed class TelegramProxyRunnerService : ITelegramProxyRunnerService
{
    private readonly IAppSettingsService _settingsService;
    private readonly ITelegramProxyHostService _hostService;

    public TelegramProxyRunnerService(IAppSettingsService settingsService, ITelegramProxyHostService hostService)
    {
        _settingsService = settingsService;
        _hostService = hostService;
    }

    public Task StartAsync()
    {
        var stored = _settingsService.Get();
        var settings = TelegramProxyLinkService.EnsureTelegramSettings(stored);
        // Saves only when a value was generated, so existing settings are not rewritten.
        if (stored.TelegramProxySecret != settings.TelegramProxySecret || stored.TelegramProxyPort != settings.TelegramProxyPort)
        {
            _settingsService.Save(settings);
        }

        var redirects = new Dictionary<int, string>();
        foreach (var line in settings.TelegramDcIps)
        {
            var parts = line.Split(':', 2, StringSplitOptions.TrimEntries);
            if (parts.Length == 2 && int.TryParse(parts[0], out var dc) && parts[1].Length > 0)
            {
                // A later line for the same DC overwrites an earlier one.
                redirects[dc] = parts[1];
            }
        }

        var config = new TelegramProxyRuntimeConfig(
            string.IsNullOrWhiteSpace(settings.TelegramProxyHost) ? "127.0.0.1" : settings.TelegramProxyHost,
            settings.TelegramProxyPort,
            Convert.FromHexString(settings.TelegramProxySecret!),
            redirects,
            settings.TelegramCfProxyFallback);
        return _hostService.StartAsync(config);
    }

    public Task StopAsync() => _hostService.StopAsync();
}
