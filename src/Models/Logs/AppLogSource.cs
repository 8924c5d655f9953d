/*
 * Tells which part a log entry came from: bypass or Telegram.
 */
namespace Detour.Models.Logs;

public enum AppLogSource
{
    Bypass,
    Telegram
}
