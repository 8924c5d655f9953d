/*
 * View model for a sign-in dialog that passes the typed login and password to the license admin
 * service. On success it clears the password and raises UnlockSucceeded; on failure it shows a
 * localized failure message. Labels are read from AppCopy on every get, so OnLanguageChanged only
 * raises change notifications.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core.Localization;
using Detour.Services.App;

namespace Detour.ViewModels.Settings;

/// <summary>
/// Developer unlock dialog. A failed attempt keeps the feature locked.
/// </summary>
public sealed partial class DeveloperUnlockViewModel : ObservableObject
{
    private readonly ILicenseAdminService _licenseAdmin;

    public DeveloperUnlockViewModel(ILicenseAdminService licenseAdmin)
    {
        _licenseAdmin = licenseAdmin;
    }

    public string Title => AppCopy.LicenseAdmin.UnlockTitle;
    public string LoginLabel => AppCopy.LicenseAdmin.UnlockLoginLabel;
    public string PasswordLabel => AppCopy.LicenseAdmin.UnlockPasswordLabel;
    public string UnlockButtonLabel => AppCopy.LicenseAdmin.UnlockButton;
    public string CancelButtonLabel => AppCopy.DiagnosticsUi.Cancel;

    /// <summary>
    /// The ObservableProperty generator turns each field into a public property with change
    /// notification; Unlock reads Login and Password.
    /// </summary>
    [ObservableProperty]
    private string _login = string.Empty;

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    public event EventHandler? UnlockSucceeded;

    [RelayCommand]
    private void Unlock()
    {
        if (_licenseAdmin.TryUnlockSession(Login, Password))
        {
            // The password is cleared only on success; a failed attempt keeps both fields as
            // typed.
            Password = string.Empty;
            UnlockSucceeded?.Invoke(this, EventArgs.Empty);
            return;
        }

        StatusMessage = AppCopy.LicenseAdmin.UnlockFailed;
    }

    public void OnLanguageChanged()
    {
        // StatusMessage is not re-raised here, so a failure message already shown keeps its
        // earlier language.
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(LoginLabel));
        OnPropertyChanged(nameof(PasswordLabel));
        OnPropertyChanged(nameof(UnlockButtonLabel));
        OnPropertyChanged(nameof(CancelButtonLabel));
    }
}
