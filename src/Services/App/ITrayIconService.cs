using System.Windows;

namespace Detour.Services.App;

public interface ITrayIconService : IDisposable
{
    void Initialize(Window mainWindow);

    void ShowNotification(string title, string message, AppNotificationKind kind = AppNotificationKind.Info);
}
