/*
 * Backs the Settings page: it loads app settings, the bypass file modes and the service status
 * into observable properties, and writes each change back as the generated On...Changed hooks
 * fire. Those hooks write through the settings, theme, language, hotkey or bypass-file service.
 * The _isLoading flag is the state they share: LoadSettings and BuildLocalizedLists set it while
 * they fill properties, and the hooks skip it so loading saves nothing. Commands call services and
 * report results as notifications, and RunAsync re-reads the status lines after service actions. A
 * language change rebuilds the option lists and raises the caption properties again; Dispose
 * releases the constructor's two event subscriptions.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core;
using Detour.Core.Constants;
using Detour.Core.Localization;
using Detour.Core.Ui;
using Detour.Infrastructure;
using Detour.Models.App;
using Detour.Models.Settings;
using Detour.Models.Zapret;
using Detour.Services.App;
using Detour.Services.Zapret;
using Detour.ViewModels.Shell;

namespace Detour.ViewModels.Settings;

/// <summary>
/// The Settings page. Toggles and pickers write through IAppSettingsService as soon as they change
/// ("Saved automatically"); text fields (schedule times, exclusions) are saved by their button.
/// Results are shown as notifications.
/// </summary>
public sealed partial class SettingsViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// The services the page reads from and writes through; each is assigned once in the
    /// constructor and never replaced.
    /// </summary>
    private readonly IAppSettingsService _settingsService;
    private readonly IThemeService _themeService;
    private readonly ILocalizationService _localizationService;
    private readonly IWindowsAutostartService _autostartService;
    private readonly IGlobalHotkeyService _hotkeyService;
    private readonly IZapretSettingsService _zapretSettingsService;
    private readonly IZapretUserExcludeListService _excludeListService;
    private readonly IZapretListsUpdateService _listsUpdateService;
    private readonly IZapretStrategyService _strategyService;
    private readonly IZapretStatusService _statusService;
    private readonly IZapretRunnerService _runnerService;
    private readonly ICurlAvailabilityService _curlService;
    private readonly ILegacyBypassCleanupService _legacyCleanupService;
    private readonly ILicenseService _licenseService;
    private readonly IAppUpdateService _updateService;
    private readonly ISupportBundleService _supportBundleService;
    private readonly IChangelogService _changelogService;
    private readonly IOnboardingFlowService _onboardingFlowService;
    private readonly AppTourViewModel _appTour;
    private readonly IDeveloperUnlockService _developerUnlockService;
    private readonly ISmartNotificationService _notifications;

    /// <summary>
    /// Set while values are loaded from settings, so that loading does not save them back or apply
    /// them again.
    /// </summary>
    private bool _isLoading;

    /// <summary>
    /// Filled by BuildLocalizedLists, so it is fetched again on each language change;
    /// VisibleReleases shows either all of it or only its first entry.
    /// </summary>
    private IReadOnlyList<ChangelogReleaseDisplay> _releaseHistory = [];

    /// <summary>
    /// Changing it re-reads the status lines through OnSelectedSectionChanged, except while
    /// BuildLocalizedLists is rebuilding the sections.
    /// </summary>
    [ObservableProperty] private SettingsSectionNavItem? _selectedSection;

    /// <summary>
    /// Each of these writes its own AppSettings field through Save in its change hook, so a value
    /// assigned during loading is shown but not saved back.
    /// </summary>
    [ObservableProperty] private bool _autoStartBypassOnLaunch;
    [ObservableProperty] private bool _autoStartWithWindows;
    [ObservableProperty] private bool _minimizeToTrayOnClose;
    [ObservableProperty] private bool _autoRestartOnCrash;
    [ObservableProperty] private bool _checkUpdatesOnStartup;
    [ObservableProperty] private bool _enableNotifications;

    /// <summary>
    /// These hold items taken from the current option lists, so after a rebuild the matching item
    /// of the new list is selected again.
    /// </summary>
    [ObservableProperty] private EnumOption<AppTheme>? _selectedTheme;
    [ObservableProperty] private EnumOption<AppLanguage>? _selectedLanguage;

    /// <summary>
    /// Every change to these goes through SaveHotkeys, which also reloads the hotkey service so the
    /// new binding is used at once.
    /// </summary>
    [ObservableProperty] private bool _hotkeysEnabled;
    [ObservableProperty] private string _hotkeyStartBypass = string.Empty;
    [ObservableProperty] private string _hotkeyStopBypass = string.Empty;
    [ObservableProperty] private string _hotkeyToggleBypass = string.Empty;
    [ObservableProperty] private string _hotkeyShowWindow = string.Empty;

    /// <summary>
    /// ServiceStatusText and CurlStatusText are refreshed from their services;
    /// LegacyServicesStatusText is set only by RemoveLegacyServicesAsync and stays empty until that
    /// runs.
    /// </summary>
    [ObservableProperty] private string _serviceStatusText = string.Empty;
    [ObservableProperty] private string _curlStatusText = string.Empty;
    [ObservableProperty] private string _legacyServicesStatusText = string.Empty;
    /// <summary>
    /// Unlike the app settings, these two are stored in the bundle's own files through
    /// IZapretSettingsService, and they are read back from those files on each rebuild.
    /// </summary>
    [ObservableProperty] private EnumOption<GameFilterMode>? _selectedGameFilter;
    [ObservableProperty] private EnumOption<IpsetFilterMode>? _selectedIpset;
    /// <summary>
    /// Typing here saves nothing; the text is written only by SaveExcludeDomains, and the schedule
    /// times below only by SaveSchedule.
    /// </summary>
    [ObservableProperty] private string _excludeDomainsText = string.Empty;
    [ObservableProperty] private bool _enableBypassSchedule;
    [ObservableProperty] private string _scheduleStartTime = string.Empty;
    [ObservableProperty] private string _scheduleStopTime = string.Empty;
    [ObservableProperty] private bool _enableHealthMonitor;
    [ObservableProperty] private int _healthMonitorIntervalMinutes;
    [ObservableProperty] private bool _healthMonitorAutoRestart;
    [ObservableProperty] private bool _enableAdaptiveStrategy;

    /// <summary>
    /// Set by RefreshStatus and also by the licence service's StatusChanged event, so a background
    /// licence refresh updates it without a section change.
    /// </summary>
    [ObservableProperty] private string _licenseStatusText = string.Empty;

    /// <summary>
    /// The download percentage; CheckUpdatesAsync sets it back to 0 before each check so an earlier
    /// run's value is not shown.
    /// </summary>
    [ObservableProperty] private int _updateProgress;

    /// <summary>
    /// Flipping it raises VisibleReleases and the toggle label too, so the list and the button
    /// caption change together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(VisibleReleases), nameof(ReleaseHistoryToggleLabel))]
    private bool _showAllReleases;

    public SettingsViewModel(
        IAppSettingsService settingsService,
        IThemeService themeService,
        ILocalizationService localizationService,
        IWindowsAutostartService autostartService,
        IGlobalHotkeyService hotkeyService,
        IZapretSettingsService zapretSettingsService,
        IZapretUserExcludeListService excludeListService,
        IZapretListsUpdateService listsUpdateService,
        IZapretStrategyService strategyService,
        IZapretStatusService statusService,
        IZapretRunnerService runnerService,
        ICurlAvailabilityService curlService,
        ILegacyBypassCleanupService legacyCleanupService,
        ILicenseService licenseService,
        IAppUpdateService updateService,
        ISupportBundleService supportBundleService,
        IChangelogService changelogService,
        IOnboardingFlowService onboardingFlowService,
        AppTourViewModel appTour,
        IDeveloperUnlockService developerUnlockService,
        ISmartNotificationService notifications)
    {
        _settingsService = settingsService;
        _themeService = themeService;
        _localizationService = localizationService;
        _autostartService = autostartService;
        _hotkeyService = hotkeyService;
        _zapretSettingsService = zapretSettingsService;
        _excludeListService = excludeListService;
        _listsUpdateService = listsUpdateService;
        _strategyService = strategyService;
        _statusService = statusService;
        _runnerService = runnerService;
        _curlService = curlService;
        _legacyCleanupService = legacyCleanupService;
        _licenseService = licenseService;
        _updateService = updateService;
        _supportBundleService = supportBundleService;
        _changelogService = changelogService;
        _onboardingFlowService = onboardingFlowService;
        _appTour = appTour;
        _developerUnlockService = developerUnlockService;
        _notifications = notifications;

        // Both methods set _isLoading while they assign values, so none of the values they load is
        // saved back or applied a second time.
        LoadSettings();
        BuildLocalizedLists();
        // Assigned after the loading guard is cleared, so OnSelectedSectionChanged calls
        // RefreshStatus and the status lines are filled as the page is built.
        SelectedSection = Sections[0];

        // Both are removed in Dispose.
        _localizationService.LanguageChanged += OnLanguageChanged;
        _licenseService.StatusChanged += OnLicenseStatusChanged;
    }

    /// <summary>
    /// Captions for the controls; the view binds their members (Ui.Startup, Messages.RerunOnboarding
    /// and so on). Raised again when the language changes.
    /// </summary>
    public SettingsUiStrings Ui => _localizationService.Strings.SettingsUi;
    public SettingsMessagesStrings Messages => _localizationService.Strings.SettingsMessages;
    public TourStrings Tour => _localizationService.Strings.Tour;
    public ChangelogStrings Changelog => _localizationService.Strings.Changelog;

    /// <summary>
    /// BuildLocalizedLists clears and refills this collection in place, so the bound instance stays
    /// the same while its items are replaced.
    /// </summary>
    public ObservableCollection<SettingsSectionNavItem> Sections { get; } = [];
    /// <summary>
    /// These lists are replaced whole and have no change notification of their own, so
    /// BuildLocalizedLists raises it for each of them.
    /// </summary>
    public IReadOnlyList<EnumOption<AppTheme>> ThemeOptions { get; private set; } = [];
    public IReadOnlyList<EnumOption<AppLanguage>> LanguageOptions { get; private set; } = [];
    public IReadOnlyList<EnumOption<GameFilterMode>> GameFilterOptions { get; private set; } = [];
    public IReadOnlyList<EnumOption<IpsetFilterMode>> IpsetOptions { get; private set; } = [];

    public string MachineId => _licenseService.MachineId;
    /// <summary>
    /// Formatted from a localized label, so OnLanguageChanged raises it again after the language
    /// changes.
    /// </summary>
    public string AppVersionText => string.Format(AppCopy.Changelog.VersionLabel, AppVersion.Version);

    /// <summary>
    /// Only the newest release until "Show all versions" is pressed.
    /// </summary>
    public IEnumerable<ChangelogReleaseDisplay> VisibleReleases =>
        ShowAllReleases ? _releaseHistory : _releaseHistory.Take(1);

    /// <summary>
    /// Reads its caption from Ui, so it is raised both when ShowAllReleases changes and when the
    /// language changes.
    /// </summary>
    public string ReleaseHistoryToggleLabel => ShowAllReleases ? Ui.ChangelogShowLess : Ui.ChangelogShowAll;

    /// <summary>
    /// Called by the view for each click on the version text; the unlock service opens the
    /// developer unlock after several.
    /// </summary>
    public void OnVersionClicked() => _developerUnlockService.RegisterVersionClick();

    /// <summary>
    /// Loads the plain values the page shows. It runs at construction and again after the
    /// onboarding wizard is rerun; the pickers are set by BuildLocalizedLists instead.
    /// </summary>
    private void LoadSettings()
    {
        _isLoading = true;
        try
        {
            var settings = _settingsService.Get();
            AutoStartBypassOnLaunch = settings.AutoStartBypassOnLaunch;
            // The registry is what Windows reads, so it is the truth for this one.
            AutoStartWithWindows = _autostartService.IsEnabled();
            MinimizeToTrayOnClose = settings.MinimizeToTrayOnClose;
            AutoRestartOnCrash = settings.AutoRestartOnCrash;
            CheckUpdatesOnStartup = settings.CheckUpdatesOnStartup;
            EnableNotifications = settings.EnableNotifications;
            HotkeysEnabled = settings.HotkeysEnabled;
            HotkeyStartBypass = settings.HotkeyStartBypass;
            HotkeyStopBypass = settings.HotkeyStopBypass;
            HotkeyToggleBypass = settings.HotkeyToggleBypass;
            HotkeyShowWindow = settings.HotkeyShowWindow;
            EnableBypassSchedule = settings.EnableBypassSchedule;
            ScheduleStartTime = settings.ScheduleStartTime;
            ScheduleStopTime = settings.ScheduleStopTime;
            EnableHealthMonitor = settings.EnableHealthMonitor;
            HealthMonitorIntervalMinutes = settings.HealthMonitorIntervalMinutes;
            HealthMonitorAutoRestart = settings.HealthMonitorAutoRestart;
            EnableAdaptiveStrategy = settings.EnableAdaptiveStrategy;
            // The exclusion list comes from its own service, not from the settings object read
            // above.
            ExcludeDomainsText = _excludeListService.GetDomainsText();
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Option labels and section titles are copied into their objects, so they are rebuilt for a
    /// new language and the current choices picked again from the new lists.
    /// </summary>
    private void BuildLocalizedLists()
    {
        // While this is set, reassigning the Selected* properties does not reapply the theme, the
        // language or the filter modes.
        _isLoading = true;
        try
        {
            var settings = _settingsService.Get();
            ThemeOptions = FilterModeLabels.GetThemeOptions();
            LanguageOptions = FilterModeLabels.GetLanguageOptions();
            GameFilterOptions = FilterModeLabels.GetGameFilterOptions();
            IpsetOptions = FilterModeLabels.GetIpsetOptions();
            // FirstOrDefault yields null when no option carries the stored value, and the change
            // hooks ignore a null selection.
            SelectedTheme = ThemeOptions.FirstOrDefault(o => o.Value == settings.Theme);
            SelectedLanguage = LanguageOptions.FirstOrDefault(o => o.Value == _localizationService.CurrentLanguage);
            var gameFilter = _zapretSettingsService.GetGameFilterMode();
            SelectedGameFilter = GameFilterOptions.FirstOrDefault(o => o.Value == gameFilter);
            var ipset = _zapretSettingsService.GetIpsetMode();
            SelectedIpset = IpsetOptions.FirstOrDefault(o => o.Value == ipset);

            // The open section is remembered by id because the items are recreated; for example,
            // with "bypass" open the new "bypass" item is selected again. At construction the id
            // is null and nothing is selected here.
            var selectedId = SelectedSection?.Id;
            Sections.Clear();
            foreach (var (id, title) in new[]
                     {
                         ("about", Ui.SectionAbout), ("startup", Ui.SectionStartup), ("bypass", Ui.SectionBypass),
                         ("license", Ui.SectionLicense), ("maintenance", Ui.SectionMaintenance)
                     })
            {
                Sections.Add(new SettingsSectionNavItem { Id = id, Title = title, Icon = AppIcons.ForSettingsSection(id) });
            }

            // Assigned under _isLoading, so the status lines are not re-read here;
            // OnLanguageChanged calls RefreshStatus itself.
            SelectedSection = Sections.FirstOrDefault(s => s.Id == selectedId);
            _releaseHistory = _changelogService.GetReleaseHistory();
        }
        finally
        {
            _isLoading = false;
        }

        // Raised after the guard is cleared and all lists are in place, so the view sees the new
        // lists together with their selections.
        OnPropertyChanged(nameof(ThemeOptions));
        OnPropertyChanged(nameof(LanguageOptions));
        OnPropertyChanged(nameof(GameFilterOptions));
        OnPropertyChanged(nameof(IpsetOptions));
        OnPropertyChanged(nameof(VisibleReleases));
    }

    /// <summary>
    /// Status lines that other parts of the program change are read again whenever a section is
    /// opened.
    /// </summary>
    private void RefreshStatus()
    {
        // For example, a service that is installed and running with no recorded strategy shows the
        // ServiceInstalledRunning text with UnknownStrategy filled in.
        var status = _statusService.GetStatus();
        var strategy = status.InstalledStrategy ?? Messages.UnknownStrategy;
        ServiceStatusText = !status.IsServiceInstalled
            ? Messages.ServiceNotInstalled
            : string.Format(status.IsServiceRunning ? Messages.ServiceInstalledRunning : Messages.ServiceInstalledStopped, strategy);
        CurlStatusText = _curlService.StatusMessage;
        LicenseStatusText = _licenseService.GetStatus().DisplayText;
    }

    /// <summary>
    /// Used by hooks whose only effect is the saved field; during loading the assignment only
    /// updates what is shown.
    /// </summary>
    private void Save(Action<AppSettings> change)
    {
        if (!_isLoading)
        {
            _settingsService.Update(change);
        }
    }

    /// <summary>
    /// Every result of this page is shown, so the "always" path of the notification service is used.
    /// </summary>
    private void Notify(string message, AppNotificationKind kind = AppNotificationKind.Info) =>
        _notifications.NotifyAlways("Detour", message, kind);

    partial void OnSelectedSectionChanged(SettingsSectionNavItem? value)
    {
        if (value is not null && !_isLoading)
        {
            RefreshStatus();
        }
    }

    partial void OnAutoStartBypassOnLaunchChanged(bool value) => Save(s => s.AutoStartBypassOnLaunch = value);

    /// <summary>
    /// This hook does more than save, so it checks _isLoading itself; without the check, loading
    /// the value would write the autostart registry entry back.
    /// </summary>
    partial void OnAutoStartWithWindowsChanged(bool value)
    {
        if (_isLoading)
        {
            return;
        }

        _autostartService.SetEnabled(value);
        Save(s => s.AutoStartWithWindows = value);
    }

    partial void OnMinimizeToTrayOnCloseChanged(bool value) => Save(s => s.MinimizeToTrayOnClose = value);
    partial void OnAutoRestartOnCrashChanged(bool value) => Save(s => s.AutoRestartOnCrash = value);
    partial void OnCheckUpdatesOnStartupChanged(bool value) => Save(s => s.CheckUpdatesOnStartup = value);
    partial void OnEnableNotificationsChanged(bool value) => Save(s => s.EnableNotifications = value);

    partial void OnSelectedThemeChanged(EnumOption<AppTheme>? value)
    {
        if (_isLoading || value is null)
        {
            return;
        }

        // ApplyTheme also saves the choice.
        _themeService.ApplyTheme(value.Value);
        Notify(Messages.ThemeUpdated);
    }

    /// <summary>
    /// Comparing with the current language stops a selection of the language already in use from
    /// saving it again and sending a notification.
    /// </summary>
    partial void OnSelectedLanguageChanged(EnumOption<AppLanguage>? value)
    {
        if (_isLoading || value is null || value.Value == _localizationService.CurrentLanguage)
        {
            return;
        }

        // Saves the language and raises LanguageChanged, which relabels this page.
        _localizationService.SetLanguage(value.Value);
        Notify(Messages.LanguageUpdated);
    }

    partial void OnHotkeysEnabledChanged(bool value) => SaveHotkeys(s => s.HotkeysEnabled = value);
    partial void OnHotkeyStartBypassChanged(string value) => SaveHotkeys(s => s.HotkeyStartBypass = value);
    partial void OnHotkeyStopBypassChanged(string value) => SaveHotkeys(s => s.HotkeyStopBypass = value);
    partial void OnHotkeyToggleBypassChanged(string value) => SaveHotkeys(s => s.HotkeyToggleBypass = value);
    partial void OnHotkeyShowWindowChanged(string value) => SaveHotkeys(s => s.HotkeyShowWindow = value);

    /// <summary>
    /// The hotkey service reads the bindings from settings, so it reloads after each save.
    /// </summary>
    private void SaveHotkeys(Action<AppSettings> change)
    {
        if (_isLoading)
        {
            return;
        }

        _settingsService.Update(change);
        _hotkeyService.Reload();
    }

    /// <summary>
    /// The mode takes effect on the next winws start; a bypass that is already running is not
    /// restarted here.
    /// </summary>
    partial void OnSelectedGameFilterChanged(EnumOption<GameFilterMode>? value)
    {
        if (_isLoading || value is null)
        {
            return;
        }

        _zapretSettingsService.SetGameFilterMode(value.Value);
        Notify(Messages.GameFilterSaved, AppNotificationKind.Success);
    }

    /// <summary>
    /// Loaded puts the kept-aside list back, while None or Any set the real list aside, so choosing
    /// between them changes files in the lists folder.
    /// </summary>
    partial void OnSelectedIpsetChanged(EnumOption<IpsetFilterMode>? value)
    {
        if (_isLoading || value is null)
        {
            return;
        }

        _zapretSettingsService.SetIpsetMode(value.Value);
        Notify(Messages.IpSetSaved, AppNotificationKind.Success);
    }

    partial void OnEnableBypassScheduleChanged(bool value) => Save(s => s.EnableBypassSchedule = value);
    partial void OnEnableHealthMonitorChanged(bool value) => Save(s => s.EnableHealthMonitor = value);
    partial void OnHealthMonitorIntervalMinutesChanged(int value) => Save(s => s.HealthMonitorIntervalMinutes = value);
    partial void OnHealthMonitorAutoRestartChanged(bool value) => Save(s => s.HealthMonitorAutoRestart = value);

    /// <summary>
    /// The save is guarded by Save, but only turning the option on is announced, and never while
    /// loading.
    /// </summary>
    partial void OnEnableAdaptiveStrategyChanged(bool value)
    {
        Save(s => s.EnableAdaptiveStrategy = value);
        if (value && !_isLoading)
        {
            Notify(Messages.AdaptiveStrategySaved, AppNotificationKind.Success);
        }
    }

    /// <summary>
    /// The schedule service reads the times as "HH:mm" on each tick.
    /// </summary>
    [RelayCommand]
    private void SaveSchedule()
    {
        // Both times are saved together and trimmed; for example, " 07:30 " is stored as "07:30".
        _settingsService.Update(s =>
        {
            s.ScheduleStartTime = ScheduleStartTime.Trim();
            s.ScheduleStopTime = ScheduleStopTime.Trim();
        });
        Notify(Messages.ScheduleSaved, AppNotificationKind.Success);
    }

    [RelayCommand]
    private void SaveExcludeDomains()
    {
        _excludeListService.SetDomainsFromText(ExcludeDomainsText);
        // Shows the list as the service normalised it.
        ExcludeDomainsText = _excludeListService.GetDomainsText();
        Notify(Messages.BypassExcludeDomainsSaved, AppNotificationKind.Success);
    }

    /// <summary>
    /// The service runs the favourite strategy, else the last one used, else the first in the
    /// catalog, the same order the schedule uses.
    /// </summary>
    [RelayCommand]
    private async Task InstallServiceAsync()
    {
        var settings = _settingsService.Get();
        var strategies = _strategyService.GetStrategies();
        // Ids are compared case-insensitively. For example, if the favourite id is missing from
        // the catalog and the last id is present, the last-used strategy is installed.
        var strategy = strategies.FirstOrDefault(s => s.Id.Equals(settings.FavoriteStrategyId ?? "", StringComparison.OrdinalIgnoreCase))
                       ?? strategies.FirstOrDefault(s => s.Id.Equals(settings.LastStrategyId ?? "", StringComparison.OrdinalIgnoreCase))
                       ?? strategies.FirstOrDefault();
        // Only an empty catalog reaches this branch, since the last fallback takes any first
        // strategy.
        if (strategy is null)
        {
            Notify(Messages.NoStrategyForService, AppNotificationKind.Warning);
            return;
        }

        // RunAsync shows a thrown error, such as the preflight, the trial refusal or the sc.exe
        // output, and re-reads the service status line either way.
        await RunAsync(async () =>
        {
            await _runnerService.InstallServiceAsync(strategy);
            Notify(string.Format(Messages.ServiceInstalled, strategy.DisplayName), AppNotificationKind.Success);
        });
    }

    [RelayCommand]
    private Task RemoveServiceAsync() => RunAsync(async () =>
    {
        await _runnerService.RemoveServiceAsync();
        Notify(Messages.ServiceRemoved, AppNotificationKind.Success);
    });

    [RelayCommand]
    private async Task UpdateListsAsync()
    {
        try
        {
            var result = await _listsUpdateService.UpdateListsAsync();
            // For example, a sync that changed only 3 lists shows ListsUpdated with 3; any added
            // or updated strategy or bin file switches to the fuller ZapretSynced text.
            if (result.AlreadyUpToDate)
            {
                Notify(Messages.ZapretAlreadyUpToDate);
            }
            else if (result.StrategiesAdded + result.StrategiesUpdated + result.BinsUpdated == 0)
            {
                Notify(string.Format(Messages.ListsUpdated, result.ListsUpdated), AppNotificationKind.Success);
            }
            else
            {
                Notify(string.Format(Messages.ZapretSynced, result.StrategiesAdded + result.StrategiesUpdated,
                    result.ListsUpdated, result.BinsUpdated), AppNotificationKind.Success);
            }
        }
        catch (Exception ex)
        {
            // Unlike RunAsync, a failure here is shown as a warning and the status lines are not
            // re-read.
            Notify(string.Format(Messages.ListsUpdateError, ex.Message), AppNotificationKind.Warning);
        }
    }

    [RelayCommand]
    private void CheckCurl()
    {
        // Refreshes the service first, so the message shown is current without waiting for a
        // section change.
        _curlService.Refresh();
        CurlStatusText = _curlService.StatusMessage;
    }

    [RelayCommand]
    private void CopyMachineId()
    {
        Clipboard.SetText(MachineId);
        Notify(Messages.MachineIdCopied, AppNotificationKind.Success);
    }

    /// <summary>
    /// Checks, asks before downloading, then downloads with progress. A verified package hands over
    /// to the updater, which needs this process gone.
    /// </summary>
    [RelayCommand]
    private async Task CheckUpdatesAsync()
    {
        UpdateProgress = 0;
        var check = await _updateService.CheckForUpdatesAsync();
        // Even when a newer version is reported, nothing can be downloaded without a package URL
        // or a download URL, so the service's message is shown instead.
        if (!check.UpdateAvailable ||
            (string.IsNullOrWhiteSpace(check.PackageUrl) && string.IsNullOrWhiteSpace(check.DownloadUrl)))
        {
            Notify(check.Message);
            return;
        }

        var answer = MessageBox.Show(
            string.Format(AppCopy.Update.DownloadConfirm, check.LatestVersion, check.CurrentVersion),
            AppCopy.Update.DownloadConfirmTitle,
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);
        if (answer != MessageBoxResult.Yes)
        {
            Notify(AppCopy.Update.DownloadCancelled);
            return;
        }

        // The version, hash and signature from the check are passed along, so the downloaded
        // package can be checked against what the check reported.
        var result = await _updateService.DownloadAndApplyUpdateAsync(
            check.PackageUrl,
            check.DownloadUrl,
            new Progress<int>(percent => UpdateProgress = percent),
            expectedVersion: check.LatestVersion,
            packageSha256: check.PackageSha256,
            signature: check.Signature);
        Notify(result.Message, result.Success ? AppNotificationKind.Success : AppNotificationKind.Error);
        if (result.Success)
        {
            // Reached only after a successful apply; after a failure the app keeps running and the
            // error stays on screen.
            App.ShutdownForUpdate();
        }
    }

    [RelayCommand]
    private Task CreateSupportBundleAsync() => RunAsync(async () =>
    {
        var path = await _supportBundleService.CreateBundleAsync();
        Notify(string.Format(Messages.SupportBundlePath, path), AppNotificationKind.Success);
    });

    /// <summary>
    /// The folder the file logs and the updater's log are written to.
    /// </summary>
    [RelayCommand]
    private void OpenLogsFolder()
    {
        // CreateDirectory also returns a folder that already exists, so the folder is there before
        // Explorer opens it; the path is quoted in case it contains spaces.
        var folder = Directory.CreateDirectory(Path.Combine(AppDataPaths.Root, "logs")).FullName;
        Process.Start(new ProcessStartInfo("explorer.exe", $"\"{folder}\"") { UseShellExecute = true });
        Notify(string.Format(Messages.LogsFolderOpened, folder));
    }

    [RelayCommand]
    private Task RemoveLegacyServicesAsync() => RunAsync(async () =>
    {
        // The lookup and the removal both run off the UI thread, since they query and change
        // system services.
        var found = await Task.Run(_legacyCleanupService.FindConflictingServices);
        if (found.Count == 0)
        {
            LegacyServicesStatusText = Messages.LegacyServicesNone;
            Notify(Messages.LegacyServicesNone);
            return;
        }

        LegacyServicesStatusText = string.Format(Messages.LegacyServicesStatusFound, string.Join(", ", found));
        // Without elevation the services that were found are listed but none is removed.
        if (!AdminElevationHelper.IsRunningAsAdministrator())
        {
            Notify(Messages.LegacyServicesAdminRequired, AppNotificationKind.Warning);
            return;
        }

        var removed = await Task.Run(_legacyCleanupService.RemoveConflictingServices);
        // Names are matched case-insensitively; for example, found [A, B] and removed [a] leaves
        // [B], so the partial text is shown as a warning.
        var left = found.Except(removed, StringComparer.OrdinalIgnoreCase).ToList();
        LegacyServicesStatusText = left.Count == 0
            ? string.Format(Messages.LegacyServicesRemoved, string.Join(", ", removed))
            : string.Format(Messages.LegacyServicesPartial, string.Join(", ", removed), string.Join(", ", left));
        Notify(LegacyServicesStatusText, left.Count == 0 ? AppNotificationKind.Success : AppNotificationKind.Warning);
    });

    [RelayCommand]
    private void UninstallApp()
    {
        var answer = MessageBox.Show(
            Messages.UninstallAppConfirmMessage,
            Messages.UninstallAppConfirmTitle,
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);
        if (answer != MessageBoxResult.Yes)
        {
            return;
        }

        // When no uninstall command is found, nothing is started and the user is told so.
        if (!AppUninstallHelper.TryGetUninstallCommand(out var command))
        {
            Notify(Messages.UninstallAppNotFound, AppNotificationKind.Warning);
            return;
        }

        Notify(Messages.UninstallAppStarting);
        AppUninstallHelper.LaunchUninstaller(command);
    }

    [RelayCommand]
    private void RerunOnboarding()
    {
        // A false result means the wizard did not run, so the settings are not reloaded and
        // nothing is announced.
        if (!_onboardingFlowService.RunAgain())
        {
            return;
        }

        // The wizard may have changed the bypass autostart.
        LoadSettings();
        Notify(Messages.OnboardingRestarted, AppNotificationKind.Success);
    }

    [RelayCommand]
    private void RerunTour()
    {
        _appTour.Restart();
        Notify(Tour.TourRestarted);
    }

    [RelayCommand]
    private void ToggleReleaseHistory() => ShowAllReleases = !ShowAllReleases;

    /// <summary>
    /// A failure is shown with the message the service gave; the status lines are read again
    /// either way.
    /// </summary>
    private async Task RunAsync(Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            Notify(ex.Message, AppNotificationKind.Error);
        }
        finally
        {
            // Runs in finally, so a failed install or removal still updates the service status
            // line.
            RefreshStatus();
        }
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // The lists are rebuilt before the captions are raised, and RefreshStatus then formats the
        // status lines in the new language, since the rebuild skipped it under its guard.
        BuildLocalizedLists();
        RefreshStatus();
        OnPropertyChanged(nameof(Ui));
        OnPropertyChanged(nameof(Messages));
        OnPropertyChanged(nameof(Tour));
        OnPropertyChanged(nameof(Changelog));
        OnPropertyChanged(nameof(AppVersionText));
        OnPropertyChanged(nameof(ReleaseHistoryToggleLabel));
    }

    /// <summary>
    /// May arrive from a background refresh; WPF marshals a changed string property to the UI
    /// thread itself.
    /// </summary>
    private void OnLicenseStatusChanged(object? sender, LicenseStatus status) =>
        LicenseStatusText = status.DisplayText;

    /// <summary>
    /// Removes the two subscriptions made in the constructor, so the language and licence services
    /// stop calling into this page once it is disposed.
    /// </summary>
    public void Dispose()
    {
        _localizationService.LanguageChanged -= OnLanguageChanged;
        _licenseService.StatusChanged -= OnLicenseStatusChanged;
    }
}
