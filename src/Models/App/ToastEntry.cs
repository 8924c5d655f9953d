/*
 * Builds toast queue entries that pair text and kind with an icon and an expiry time.
 */
using Detour.Core.Ui;
using Detour.Services.App;

namespace Detour.Models.App;

/// <summary>Запись очереди toast-уведомлений.</summary>
public sealed class ToastEntry
{
    public required string Text { get; init; }
    public required AppNotificationKind Kind { get; init; }
    public required string IconGlyph { get; init; }

    /// <summary>
    /// Being internal, the expiry is readable only within this assembly, and it is fixed in UTC at
    /// creation.
    /// </summary>
    internal DateTime ExpiresAt { get; init; }

    public static ToastEntry Create(string text, AppNotificationKind kind, int durationMs)
    {
        // Success, Warning and Error get their own icons, and any other kind falls back to the
        // info icon.
        var icon = kind switch
        {
            AppNotificationKind.Success => AppIcons.Success,
            AppNotificationKind.Warning => AppIcons.Warning,
            AppNotificationKind.Error => AppIcons.Error,
            _ => AppIcons.Info
        };

        return new ToastEntry
        {
            Text = text,
            Kind = kind,
            IconGlyph = icon,
            ExpiresAt = DateTime.UtcNow.AddMilliseconds(durationMs)
        };
    }
}
