/*
 * Merges process exit and running-state events, manual NotifyChanged calls and a two-minute poll
 * into a single StatusChanged event on the dispatcher. A burst of requests raises the event once,
 * 200 ms after the first of them. After Dispose, requests are ignored.
 */
using System.Windows.Threading;
using Detour.Services.Zapret;

namespace Detour.Services.App;

public sealed class AppStatusNotifier : IAppStatusNotifier, IDisposable
{
    private static readonly TimeSpan DebounceInterval = TimeSpan.FromMilliseconds(200);

    private readonly DispatcherTimer _pollTimer;
    private readonly DispatcherTimer _debounceTimer;
    private bool _isDisposed;
    private bool _pendingNotify;

    public AppStatusNotifier(IWinwsProcessService processService)
    {
        processService.ProcessExited += (_, _) => NotifyChanged();
        processService.RunningStateChanged += (_, _) => NotifyChanged();

        _debounceTimer = new DispatcherTimer
        {
            Interval = DebounceInterval
        };
        _debounceTimer.Tick += (_, _) =>
        {
            // Stopping first, and clearing the flag before raising, lets a handler's own
            // NotifyChanged start a new window.
            _debounceTimer.Stop();
            if (!_pendingNotify || _isDisposed)
            {
                return;
            }

            _pendingNotify = false;
            StatusChanged?.Invoke(this, EventArgs.Empty);
        };

        _pollTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMinutes(2)
        };
        _pollTimer.Tick += (_, _) => NotifyChanged();
        _pollTimer.Start();
    }

    public event EventHandler? StatusChanged;

    public void NotifyChanged()
    {
        if (_isDisposed)
        {
            return;
        }

        _pendingNotify = true;
        // A running timer is not restarted, so a steady stream of requests can't delay the event
        // indefinitely.
        if (!_debounceTimer.IsEnabled)
        {
            _debounceTimer.Start();
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _pollTimer.Stop();
        _debounceTimer.Stop();
        _isDisposed = true;
    }
}
