namespace Detour.Services.Telegram.Proxy;

/// <summary>
/// Everything one run of <see cref="TelegramProxyServer"/> needs, built from AppSettings when the
/// proxy starts. Secret is the 16 raw bytes of the hex secret; DcRedirects maps a DC id to the
/// address its WebSocket front-end is reached through.
/// </summary>
public sealed record TelegramProxyRuntimeConfig(
    string Host,
    int Port,
    byte[] Secret,
    IReadOnlyDictionary<int, string> DcRedirects,
    bool TcpFallbackEnabled);
