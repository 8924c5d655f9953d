/*
 * Drives the Settings page view model through its properties and commands, then checks the outcome
 * where it lands: in the app settings read back by a new AppSettingsService, in the bypass bundle
 * files under the rig's paths, and in the page's localized labels. xUnit builds a new instance of
 * the class for each test, so every test gets its own rig and page from the constructor and has
 * them disposed afterwards.
 */
using Detour.Core.Localization;
using Detour.Infrastructure.Navigation;
using Detour.Models.App;
using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.Services.Zapret;
using Detour.Tests.TestSupport;
using Detour.ViewModels.Settings;
using Detour.ViewModels.Shell;

namespace Detour.Tests.Settings;

/// <summary>
/// The Settings page over the real settings, localization, changelog and bypass file services. The
/// services that reach Windows (registry, sc.exe, theme, tray) answer with empty values.
/// </summary>
public sealed class SettingsViewModelTests : IDisposable
{
    private readonly BypassRig _rig = new();
    private readonly LocalizationService _localization;
    private readonly SettingsViewModel _settings;

    public SettingsViewModelTests()
    {
        // The rig's bootstrap and the saved language are both set up before the view model is
        // built from them.
        _rig.Bootstrap.EnsureInitialized();
        _localization = new LocalizationService(_rig.Settings);
        _localization.ApplySavedLanguage();
        // The status stub answers with a default ZapretRuntimeStatus and the license stub with an
        // unlicensed LicenseStatus for any method returning that type, and null otherwise; the
        // hotkey argument is null.
        _settings = new SettingsViewModel(
            _rig.Settings,
            InterfaceStub.Create<IThemeService>(),
            _localization,
            InterfaceStub.Create<IWindowsAutostartService>(),
            // Its Initialize takes a WPF Window, which no stand-in can name here; the hotkey group is
            // not reached by these tests.
            null!,
            _rig.FilterModes,
            _rig.ExcludeList,
            InterfaceStub.Create<IZapretListsUpdateService>(),
            _rig.Strategies,
            InterfaceStub.Create<IZapretStatusService>(_ => new ZapretRuntimeStatus()),
            InterfaceStub.Create<IZapretRunnerService>(),
            InterfaceStub.Create<ICurlAvailabilityService>(),
            InterfaceStub.Create<ILegacyBypassCleanupService>(),
            InterfaceStub.Create<ILicenseService>(m => m.ReturnType == typeof(LicenseStatus) ? new LicenseStatus(false, null, 0, "") : null),
            InterfaceStub.Create<IAppUpdateService>(),
            InterfaceStub.Create<ISupportBundleService>(),
            new ChangelogService(_rig.Settings, _localization),
            InterfaceStub.Create<IOnboardingFlowService>(),
            new AppTourViewModel(InterfaceStub.Create<INavigationCoordinator>(), _rig.Settings, _localization),
            InterfaceStub.Create<IDeveloperUnlockService>(),
            InterfaceStub.Create<ISmartNotificationService>());
    }

    public void Dispose()
    {
        // The page is disposed before the rig whose services it was built on.
        _settings.Dispose();
        _rig.Dispose();
    }

    [Fact]
    public void ToggledOptionAndChangedScheduleAreSaved()
    {
        _settings.MinimizeToTrayOnClose = true;
        // The schedule times are stored when SaveScheduleCommand runs; the spaces around " 07:45 "
        // are expected to be trimmed, so "07:45" is saved.
        _settings.ScheduleStartTime = " 07:45 ";
        _settings.ScheduleStopTime = "22:10";
        _settings.SaveScheduleCommand.Execute(null);

        var saved = new AppSettingsService().Get();
        Assert.True(saved.MinimizeToTrayOnClose);
        Assert.Equal("07:45", saved.ScheduleStartTime);
        Assert.Equal("22:10", saved.ScheduleStopTime);
    }

    [Fact]
    public void ChosenLanguageIsAppliedAndThePageRelabelled()
    {
        var raised = new List<string?>();
        // Every raised property name is recorded so the test can see that Ui changed, which is
        // what relabels the page.
        _settings.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        // Picking Russian saves the language and swaps the page's strings, section titles, theme
        // labels and release notes.
        _settings.SelectedLanguage = _settings.LanguageOptions.Single(o => o.Value == AppLanguage.Russian);

        var russian = LocalizationCatalog.ForLanguage(AppLanguage.Russian);
        Assert.Equal(AppLanguage.Russian, new AppSettingsService().Get().Language);
        Assert.Contains(nameof(SettingsViewModel.Ui), raised);
        Assert.Equal(russian.SettingsUi.Startup, _settings.Ui.Startup);
        // Sections are looked up by their Id, which stays "bypass" in every language while the
        // title changes.
        Assert.Equal(russian.SettingsUi.SectionBypass, _settings.Sections.Single(s => s.Id == "bypass").Title);
        // The picker still shows the saved theme, now under its Russian label.
        Assert.Equal(russian.Filters.ThemeSystem, _settings.SelectedTheme!.Label);
        // The release history is read from Assets/changelog.json in the new language.
        Assert.Equal("Приложение переименовано в Detour", _settings.VisibleReleases.Single().Items[0]);
    }

    [Fact]
    public void FilterAndExclusionChoicesReachTheBundleFiles()
    {
        // UdpOnly is expected in the game-filter flag file as the text "udp".
        _settings.SelectedGameFilter = _settings.GameFilterOptions.Single(o => o.Value == GameFilterMode.UdpOnly);
        _settings.SelectedIpset = _settings.IpsetOptions.Single(o => o.Value == IpsetFilterMode.None);
        // The comma-separated domains reach the user exclude list file once
        // SaveExcludeDomainsCommand runs; the check needs only that both names appear, not the
        // file's layout.
        _settings.ExcludeDomainsText = "bank.example, shop.example";
        _settings.SaveExcludeDomainsCommand.Execute(null);

        Assert.Equal("udp", File.ReadAllText(_rig.Paths.GameFilterFlagFile).Trim());
        // The ipset mode is read back through a separate ZapretSettingsService over the same
        // paths.
        Assert.Equal(IpsetFilterMode.None, new ZapretSettingsService(_rig.Paths).GetIpsetMode());
        var excluded = File.ReadAllText(_rig.Paths.ListExcludeUserFile);
        Assert.Contains("bank.example", excluded);
        Assert.Contains("shop.example", excluded);
    }
}
