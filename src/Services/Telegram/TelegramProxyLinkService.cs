using System.Security.Cryptography;
using System.Text.Json;
using Detour.Models.App;
using Detour.Services.App;

namespace Detour.Services.Telegram;

/// <summary>
/// Connection details for Telegram clients. The link carries a "dd" secret, which makes the
/// client use the padded intermediate transport; the proxy reads only the plain 64-byte init, so
/// no "ee" (fake-TLS) secret is ever offered.
/// </summary>
public sealed class TelegramProxyLinkService : ITelegramProxyLinkService
{
    public const int DefaultPort = 1443;

    private readonly IAppSettingsService _settingsService;

    public TelegramProxyLinkService(IAppSettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// Returns a copy of the settings with a new random 16-byte secret (32 hex characters) when
    /// none is stored and the default port when none is set. The original is left untouched.
    /// </summary>
    public static AppSettings EnsureTelegramSettings(AppSettings settings)
    {
        var copy = JsonSerializer.Deserialize<AppSettings>(JsonSerializer.Serialize(settings))!;
        if (string.IsNullOrWhiteSpace(copy.TelegramProxySecret))
        {
            copy.TelegramProxySecret = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        }

        if (copy.TelegramProxyPort == 0)
        {
            copy.TelegramProxyPort = DefaultPort;
        }

        return copy;
    }

    /// <summary>The configured host, or 127.0.0.1 when it is blank or means every interface.</summary>
    public string GetDisplayHost()
    {
        var host = _settingsService.Get().TelegramProxyHost;
        return string.IsNullOrWhiteSpace(host) || host is "0.0.0.0" or "*" ? "127.0.0.1" : host;
    }

    public string GetConnectLink()
    {
        var settings = EnsureTelegramSettings(_settingsService.Get());
        return $"tg://proxy?server={GetDisplayHost()}&port={settings.TelegramProxyPort}&secret=dd{settings.TelegramProxySecret}";
    }
}
