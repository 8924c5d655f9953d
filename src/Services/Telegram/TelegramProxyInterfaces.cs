using Detour.Services.Telegram.Proxy;

namespace Detour.Services.Telegram;

/// <summary>
/// Where the proxy keeps its own files. It keeps none today: its settings live in AppSettings and
/// its log lines in the host's buffer.
/// </summary>
public interface ITelegramProxyPaths
{
}

public interface ITelegramProxyBootstrapService
{
    /// <summary>Runs on a pool thread at start-up; never throws.</summary>
    void EnsureInitialized();
}

/// <summary>
/// Owns the in-process proxy server and its log. Events may be raised on a pool thread.
/// </summary>
public interface ITelegramProxyHostService : IDisposable
{
    bool IsRunning { get; }

    event EventHandler? RunningStateChanged;

    event EventHandler<string>? LogReceived;

    Task StartAsync(TelegramProxyRuntimeConfig config);

    Task StopAsync();

    void AppendLog(string line);

    IReadOnlyList<string> GetRecentLogs();

    void ClearLogs();
}

public interface ITelegramProxyLinkService
{
    string GetDisplayHost();

    string GetConnectLink();
}

public interface ITelegramProxyRunnerService
{
    /// <summary>Throws with a message fit to show the user.</summary>
    Task StartAsync();

    Task StopAsync();
}

public interface ITelegramAutoStartService
{
    /// <summary>Never throws: a failure is written to the proxy log.</summary>
    Task TryAutoStartAsync();
}
