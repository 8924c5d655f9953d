using Detour.Services.App;

namespace Detour.Services.Telegram;

public sealed class TelegramAutoStartService : ITelegramAutoStartService
{
    private readonly IAppSettingsService _settingsService;
    private readonly ITelegramProxyRunnerService _runnerService;
    private readonly ITelegramProxyHostService _hostService;

    public TelegramAutoStartService(
        IAppSettingsService settingsService,
        ITelegramProxyRunnerService runnerService,
        ITelegramProxyHostService hostService)
    {
        _settingsService = settingsService;
        _runnerService = runnerService;
        _hostService = hostService;
    }

    /// <summary>
    /// Starts the proxy when AutoStartTelegramProxy is set and it is not already running. A
    /// failure is logged, never thrown, so the start-up steps after it still run.
    /// </summary>
    public async Task TryAutoStartAsync()
    {
        try
        {
            if (_settingsService.Get().AutoStartTelegramProxy && !_hostService.IsRunning)
            {
                await _runnerService.StartAsync();
            }
        }
        catch (Exception ex)
        {
            _hostService.AppendLog($"[Detour] {ex.Message}");
        }
    }
}
