namespace Detour.Services.Zapret;

/// <summary>
/// Owns the winws.exe process this program starts, and the bypass log. Events are raised on
/// background threads.
/// </summary>
public interface IWinwsProcessService
{
    bool IsManagedProcessRunning { get; }

    event EventHandler<WinwsProcessExitEventArgs>? ProcessExited;

    event EventHandler? RunningStateChanged;

    event EventHandler<string>? LogReceived;

    /// <summary>
    /// Starts bin/winws.exe with the given argument line. Throws when it cannot be started.
    /// </summary>
    void Start(string arguments);

    /// <summary>
    /// Kills the managed winws (its exit is reported as intentional) and waits for it to end.
    /// </summary>
    Task StopAsync();

    /// <summary>
    /// True once winws reports that traffic capture started, or is still running when the timeout
    /// ends; false when it is not running or exits first.
    /// </summary>
    Task<bool> WaitForProcessAsync(TimeSpan timeout, CancellationToken cancellationToken);

    void AppendLog(string line);

    IReadOnlyList<string> GetRecentLogs();

    void ClearLogs();
}
