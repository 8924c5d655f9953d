/*
 * Keeps a short list of toast entries for binding and adds new ones on the UI thread. An entry
 * with the same text and kind is replaced, and the oldest entries are trimmed past three. A 250 ms
 * timer removes expired entries. Enqueue starts the timer, and Dismiss or a tick stops it once the
 * list is empty. Dispose stops and detaches the timer and clears the list.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Services.App;

namespace Detour.ViewModels.Shell;

/// <summary>
/// Lightweight in-window toast host. UI-thread only.
/// </summary>
public sealed partial class ToastHostViewModel : ObservableObject, IDisposable
{
    private const int MaxVisible = 3;
    private const int DefaultDurationMs = 4000;

    private readonly DispatcherTimer _expiryTimer;
    private bool _isDisposed;

    public ObservableCollection<Models.App.ToastEntry> Items { get; } = [];

    public ToastHostViewModel()
    {
        _expiryTimer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromMilliseconds(250),
        };
        _expiryTimer.Tick += OnExpiryTick;
    }

    public void Enqueue(string title, string message, AppNotificationKind kind, int durationMs = DefaultDurationMs)
    {
        var dispatcher = Application.Current?.Dispatcher;
        // Calls from another thread re-run synchronously on the dispatcher; with no running
        // Application, the call proceeds on the caller's thread.
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            dispatcher.Invoke(() => Enqueue(title, message, kind, durationMs));
            return;
        }

        var text = NotificationTextFormatter.Format(title, message);
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        // Removing an equal entry first makes a repeated toast move to the newest position instead
        // of showing twice.
        var duplicate = Items.FirstOrDefault(item =>
            string.Equals(item.Text, text, StringComparison.Ordinal) && item.Kind == kind);
        if (duplicate is not null)
        {
            Dismiss(duplicate);
        }

        Items.Add(Models.App.ToastEntry.Create(text, kind, durationMs));
        // Adding a fourth entry dismisses Items[0], the oldest one.
        while (Items.Count > MaxVisible)
        {
            Dismiss(Items[0]);
        }

        if (!_expiryTimer.IsEnabled)
        {
            _expiryTimer.Start();
        }
    }

    [RelayCommand]
    private void Dismiss(Models.App.ToastEntry entry)
    {
        if (entry is null)
        {
            return;
        }

        if (!Items.Remove(entry))
        {
            return;
        }

        if (Items.Count == 0)
        {
            _expiryTimer.Stop();
        }
    }

    private void OnExpiryTick(object? sender, EventArgs e)
    {
        var now = DateTime.UtcNow;
        // Walking backwards keeps RemoveAt from shifting indices not yet visited.
        for (var index = Items.Count - 1; index >= 0; index--)
        {
            if (Items[index].ExpiresAt <= now)
            {
                Items.RemoveAt(index);
            }
        }

        if (Items.Count == 0)
        {
            _expiryTimer.Stop();
        }
    }

    public void Dispose()
    {
        // Repeated Dispose calls return here.
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _expiryTimer.Stop();
        _expiryTimer.Tick -= OnExpiryTick;
        Items.Clear();
    }
}
