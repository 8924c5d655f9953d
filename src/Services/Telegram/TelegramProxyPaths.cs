namespace Detour.Services.Telegram;

/// <summary>
/// Holds nothing; it only implements ITelegramProxyPaths.
/// </summary>
public sealed class TelegramProxyPaths : ITelegramProxyPaths
{
}
