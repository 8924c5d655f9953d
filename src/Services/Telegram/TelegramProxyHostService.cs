using Detour.Services.App;
using Detour.Services.Telegram.Proxy;

namespace Detour.Services.Telegram;

/// <summary>
/// Runs <see cref="TelegramProxyServer"/> in-process and keeps its log: each line is timestamped,
/// the last 1000 stay in memory for the Logs page, it goes to the file log channel "telegram", and
/// LogReceived announces it.
/// </summary>
public sealed class TelegramProxyHostService : ITelegramProxyHostService
{
    private const int MaxLogLines = 1000;

    private readonly IFileLogService _fileLog;
    private readonly TelegramProxyServer _server;
    private readonly Queue<string> _logs = new();

    public TelegramProxyHostService(IFileLogService fileLog)
    {
        _fileLog = fileLog;
        _server = new TelegramProxyServer(AppendLog);
    }

    public bool IsRunning => _server.IsRunning;

    public event EventHandler? RunningStateChanged;

    public event EventHandler<string>? LogReceived;

    public async Task StartAsync(TelegramProxyRuntimeConfig config)
    {
        await _server.StartAsync(config);
        RunningStateChanged?.Invoke(this, EventArgs.Empty);
    }

    public async Task StopAsync()
    {
        await _server.StopAsync();
        RunningStateChanged?.Invoke(this, EventArgs.Empty);
    }

    public void AppendLog(string line)
    {
        var stamped = $"[{DateTime.Now:HH:mm:ss}] {line}";
        lock (_logs)
        {
            _logs.Enqueue(stamped);
            if (_logs.Count > MaxLogLines)
            {
                _logs.Dequeue();
            }
        }

        _fileLog.Append("telegram", line);
        LogReceived?.Invoke(this, stamped);
    }

    public IReadOnlyList<string> GetRecentLogs()
    {
        lock (_logs)
        {
            return _logs.ToList();
        }
    }

    public void ClearLogs()
    {
        lock (_logs)
        {
            _logs.Clear();
        }
    }

    /// <summary>Stops the server on a pool thread, so a UI-thread caller cannot deadlock on it.</summary>
    public void Dispose() => Task.Run(_server.StopAsync).GetAwaiter().GetResult();
}
