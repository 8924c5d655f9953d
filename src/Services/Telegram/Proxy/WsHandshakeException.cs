namespace Detour.Services.Telegram.Proxy;

/// <summary>
/// The WebSocket upgrade was answered with a status other than 101. A 3xx means the front-end
/// redirects this domain elsewhere, so the next domain is tried.
/// </summary>
internal sealed class WsHandshakeException(int statusCode) : Exception($"HTTP {statusCode}")
{
    public int StatusCode { get; } = statusCode;

    public bool IsRedirect => StatusCode is >= 300 and < 400;
}
