namespace Detour.Services.App;

public interface ISmartNotificationService
{
    /// <summary>
    /// Notifies only when the category's state differs from the last one; returns whether it did.
    /// </summary>
    bool NotifyOnChange(string category, string stateKey, string title, string message, AppNotificationKind kind = AppNotificationKind.Info);

    void NotifyAlways(string title, string message, AppNotificationKind kind = AppNotificationKind.Info);
}
