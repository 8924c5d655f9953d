/*
 * Counts calls to RegisterVersionClick and acts on every fifth: an already authorized user gets a
 * tray hint, anyone else gets the unlock dialog, and a success notification follows only when the
 * dialog returns true.
 */
using System.Windows;
using Detour.Core.Localization;
using Detour.Views.Developer;
using Microsoft.Extensions.DependencyInjection;

namespace Detour.Services.App;

/// <summary>
/// Opens DeveloperUnlockWindow as a dialog after five clicks. A successful unlock raises
/// ILicenseAdminService.AuthorizationChanged, which brings the Developer page into the navigation.
/// </summary>
public sealed class DeveloperUnlockService : IDeveloperUnlockService
{
    private const int ClicksToUnlock = 5;

    private readonly IServiceProvider _services;
    private readonly ILicenseAdminService _licenseAdmin;
    private readonly ITrayIconService _trayIcon;
    /// <summary>
    /// Kept across calls and reset on the fifth, so clicks 5, 10, 15 and so on each trigger.
    /// </summary>
    private int _clicks;

    public DeveloperUnlockService(IServiceProvider services, ILicenseAdminService licenseAdmin, ITrayIconService trayIcon)
    {
        _services = services;
        _licenseAdmin = licenseAdmin;
        _trayIcon = trayIcon;
    }

    public void RegisterVersionClick()
    {
        if (++_clicks < ClicksToUnlock)
            return;

        _clicks = 0;
        if (_licenseAdmin.IsAuthorized)
        {
            _trayIcon.ShowNotification("Detour", AppCopy.LicenseAdmin.UnlockGestureHint);
            return;
        }

        var window = _services.GetRequiredService<DeveloperUnlockWindow>();
        // Owner stays null when there is no main window; ShowDialog blocks until the dialog
        // closes.
        window.Owner = Application.Current?.MainWindow;
        if (window.ShowDialog() == true)
            _trayIcon.ShowNotification("Detour", AppCopy.LicenseAdmin.UnlockSuccess, AppNotificationKind.Success);
    }
}
