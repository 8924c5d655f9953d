/*
 * Suppresses repeated tray notifications. NotifyOnChange remembers the last state key for each
 * category and shows a notification only when the key differs from it. Categories are compared
 * case-insensitively and keys case-sensitively. NotifyAlways skips that memory, and ResetCategory
 * forgets a category so its next NotifyOnChange call shows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Detour.Services.App;

public sealed class SmartNotificationService : ISmartNotificationService
{
    private readonly ITrayIconService _tray;
    private readonly Dictionary<string, string> _lastState = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _gate = new();

    public SmartNotificationService(ITrayIconService tray)
    {
        _tray = tray;
    }

    public bool NotifyOnChange(string category, string stateKey, string title, string message, AppNotificationKind kind = AppNotificationKind.Info)
    {
        // The check and the update share one lock, so two concurrent callers with the same new key
        // cannot both see a change. The tray call runs after the lock is released.
        lock (_gate)
        {
            if (_lastState.TryGetValue(category, out var previous)
                && string.Equals(previous, stateKey, StringComparison.Ordinal))
            {
                return false;
            }

            _lastState[category] = stateKey;
        }

        _tray.ShowNotification(title, message, kind);
        return true;
    }

    public void NotifyAlways(string title, string message, AppNotificationKind kind = AppNotificationKind.Info)
    {
        _tray.ShowNotification(title, message, kind);
    }

    public void ResetCategory(string category)
    {
        lock (_gate)
        {
            _lastState.Remove(category);
        }
    }
}
