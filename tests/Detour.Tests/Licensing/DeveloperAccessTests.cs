using Detour.Core.Licensing;
using Detour.Core.Localization;
using Detour.Services.App;
using Detour.ViewModels.Settings;

namespace Detour.Tests.Licensing;

/// <summary>
/// Developer mode stays locked: no credential, machine or admin key unlocks it here.
/// </summary>
public sealed class DeveloperAccessTests
{
    [Fact]
    public async Task AdminPanelLoadEndsInAdminUnauthorized()
    {
        var developerLicense = new DeveloperLicenseService();
        Assert.True(developerLicense.IsConfigured);

        var error = await Assert.ThrowsAsync<UnauthorizedAccessException>(developerLicense.GetUsersAsync);
        Assert.Equal(AppCopy.DeveloperPanel.AdminUnauthorized, error.Message);

        // Code generation goes to the same admin API and is refused the same way.
        var generated = await new RemoteLicenseService().TryGenerateCodeAsync(MachineFingerprint.DisplayId, 30, 0, 0, false);
        Assert.Equal((false, AppCopy.DeveloperPanel.AdminUnauthorized), (generated!.Ok, generated.Error));
    }

    [Fact]
    public void WrongUnlockCredentialsLeaveTheDeveloperPageHidden()
    {
        var licenseAdmin = new LicenseAdminService(new RemoteLicenseService());
        var changed = false;
        licenseAdmin.AuthorizationChanged += (_, _) => changed = true;
        var unlock = new DeveloperUnlockViewModel(licenseAdmin) { Login = "admin", Password = "admin" };
        var succeeded = false;
        unlock.UnlockSucceeded += (_, _) => succeeded = true;

        unlock.UnlockCommand.Execute(null);

        Assert.Equal(AppCopy.LicenseAdmin.UnlockFailed, unlock.StatusMessage);
        Assert.False(licenseAdmin.IsAuthorized || changed || succeeded);
        Assert.Throws<InvalidOperationException>(() => licenseAdmin.GenerateCode(MachineFingerprint.DisplayId, 30, 0, 0, false));
    }
}
