using Detour.Core.Licensing;
using Detour.Core.Localization;
using Detour.Infrastructure.Navigation;
using Detour.Services.App;
using Detour.Tests.Shell;
using Detour.ViewModels.Settings;
using Detour.Tests.TestSupport;

namespace Detour.Tests.Licensing;

/// <summary>
/// Developer mode stays locked: no credential, machine or admin key unlocks it here.
/// </summary>
public sealed class DeveloperAccessTests
{
    [Fact]
    public async Task AdminPanelLoadEndsInAdminUnauthorized()
    {
        // The users list, as the panel loads it: the server refuses it with 401.
        var error = await Assert.ThrowsAsync<UnauthorizedAccessException>(new DeveloperLicenseService().GetUsersAsync);
        Assert.Equal(AppCopy.DeveloperPanel.AdminUnauthorized, error.Message);

        // The server line of the panel shows that refusal. No machine or credential can open the
        // panel, so the test opens it: the server's admin-key check is the gate under test. The
        // tray (WPF) is not reached by the stats.
        var panel = new DeveloperLicenseViewModel(
            new DeveloperLicenseService(),
            InterfaceStub.Create<ILicenseAdminService>(m => m.Name == "get_IsAuthorized" ? true : null),
            InterfaceStub.Create<ILicenseService>(),
            InterfaceStub.Create<ILocalizationService>(),
            InterfaceStub.Create<INavigationCoordinator>(),
            null!);
        await panel.RefreshServerStatsAsync();
        Assert.Equal(AppCopy.DeveloperPanel.AdminUnauthorized, panel.ServerStatusText);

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
        // MainViewModel lists the page only while IsAuthorized, re-read on AuthorizationChanged.
        Assert.False(licenseAdmin.IsAuthorized || changed || succeeded);
        Assert.Throws<InvalidOperationException>(() => licenseAdmin.GenerateCode(MachineFingerprint.DisplayId, 30, 0, 0, false));
    }
}
