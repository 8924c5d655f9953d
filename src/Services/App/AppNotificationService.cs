using System.Windows;
using System.Windows.Threading;
using Detour.ViewModels.Shell;
using WinFormsNotifyIcon = System.Windows.Forms.NotifyIcon;

namespace Detour.Services.App;

/// <summary>
/// Shows an in-app toast while the main window is attached, shown and not minimized, and a tray
/// balloon otherwise. Nothing is shown when notifications are disabled in settings.
/// </summary>
public sealed class AppNotificationService : IAppNotificationService
{
    private readonly IAppSettingsService _settingsService;
    private readonly ToastHostViewModel _host;
    private Window? _mainWindow;
    private WinFormsNotifyIcon? _fallbackNotifyIcon;

    public AppNotificationService(IAppSettingsService settingsService, ToastHostViewModel host)
    {
        _settingsService = settingsService;
        _host = host;
    }

    public void Attach(Window mainWindow) => _mainWindow = mainWindow;

    public void SetFallbackNotifyIcon(WinFormsNotifyIcon notifyIcon) => _fallbackNotifyIcon = notifyIcon;

    public bool TryShow(string title, string message, AppNotificationKind kind = AppNotificationKind.Info)
    {
        if (!_settingsService.Get().EnableNotifications)
        {
            return false;
        }

        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null)
        {
            return false;
        }

        if (dispatcher.CheckAccess())
        {
            return ShowInternal(title, message, kind);
        }

        // Off the UI thread the show is queued, and the window's state may be read only on its own
        // thread. With a window attached (and so the tray's icon set) the queued call shows a toast
        // or a balloon, so that is the result.
        dispatcher.BeginInvoke(DispatcherPriority.Normal, () => ShowInternal(title, message, kind));
        return _mainWindow is not null;
    }

    private bool ShowInternal(string title, string message, AppNotificationKind kind)
    {
        if (CanShowInAppToast())
        {
            _host.Enqueue(title, message, kind, 4000);
            return true;
        }

        // With no attached window, no balloon is shown even if a tray icon is set.
        if (_mainWindow is null)
        {
            return false;
        }

        var text = NotificationTextFormatter.Format(title, message);
        AppNotificationFallback.ShowBalloon(_fallbackNotifyIcon, title, text, kind);
        return _fallbackNotifyIcon is not null;
    }

    private bool CanShowInAppToast() =>
        _mainWindow is not null && _mainWindow.IsVisible && _mainWindow.WindowState != WindowState.Minimized;
}

internal static class AppNotificationFallback
{
    public static void ShowBalloon(WinFormsNotifyIcon? notifyIcon, string title, string message, AppNotificationKind kind)
    {
        if (notifyIcon is null)
        {
            return;
        }

        var icon = kind switch
        {
            AppNotificationKind.Success => System.Windows.Forms.ToolTipIcon.Info,
            AppNotificationKind.Warning => System.Windows.Forms.ToolTipIcon.Warning,
            AppNotificationKind.Error => System.Windows.Forms.ToolTipIcon.Error,
            _ => System.Windows.Forms.ToolTipIcon.Info
        };

        notifyIcon.ShowBalloonTip(4000, title, message, icon);
    }
}
