using System.Windows;
using WinFormsNotifyIcon = System.Windows.Forms.NotifyIcon;

namespace Detour.Services.App;

/// <summary>
/// Shows an in-app toast while the main window is attached, shown and not minimized, and a tray
/// balloon otherwise.
/// </summary>
public interface IAppNotificationService
{
    void Attach(Window mainWindow);

    void SetFallbackNotifyIcon(WinFormsNotifyIcon notifyIcon);

    /// <summary>
    /// Shows nothing and returns false when notifications are disabled in settings.
    /// </summary>
    bool TryShow(string title, string message, AppNotificationKind kind = AppNotificationKind.Info);
}
