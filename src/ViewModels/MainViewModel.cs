/*
 * Runs the main window shell. It keeps the side navigation list and a separate settings item, and
 * tracks the current section. It turns the navigation coordinator's Navigating and Navigated
 * events into slide direction, page title, subtitle and item selection. Status, language, license
 * authorization, tour and log-count events make it recompute the bypass-active flag, the status
 * label, the badges and the navigation list itself. Dispose detaches every handler the class
 * attaches, including the one on the lazily resolved log view model. Mini mode is read from
 * settings once at construction and written back on every change.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Detour.Core;
using Detour.Core.Ui;
using Detour.ViewModels.Navigation;
using Microsoft.Extensions.DependencyInjection;
using Detour.Infrastructure.Navigation;
using Detour.ViewModels.Bypass;
using Detour.ViewModels.Logs;
using Detour.ViewModels.Shell;
using Detour.Models.App;
using Detour.Core.Localization;
using Detour.Services.App;
using Detour.Services.Zapret;

namespace Detour.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    private readonly INavigationService _navigation;
    private readonly INavigationCoordinator _navigationCoordinator;
    private readonly IZapretStatusService _statusService;
    private readonly IWinwsProcessService _processService;
    private readonly IAppStatusNotifier _statusNotifier;
    private readonly IAppSettingsService _appSettingsService;
    private readonly IServiceProvider _services;
    private readonly ILocalizationService _localizationService;
    private readonly ILicenseAdminService _licenseAdmin;
    private readonly ToastHostViewModel _toastHost;
    private BypassViewModel? _bypassViewModel;
    private LogViewModel? _logViewModel;
    /// <summary>
    /// Starts as "home" to match the first RebuildNavigation call. Only OnNavigated updates it, so
    /// during Navigating it still holds the section being left.
    /// </summary>
    private string _currentSectionId = "home";
    /// <summary>
    /// Makes a second Dispose call a no-op instead of detaching the handlers twice.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Kept outside NavigationItems, so any loop that must also cover settings goes through
    /// EnumerateNavigationItems.
    /// </summary>
    [ObservableProperty] private NavigationItemViewModel? _settingsNavigationItem;
    [ObservableProperty] private bool _isBypassActive;
    [ObservableProperty] private string _appStatusLabel = AppCopy.Status.Idle;
    [ObservableProperty] private bool _isMiniMode;
    /// <summary>
    /// Holds 1 or -1 from ResolveSlideDirection and starts forward (1).
    /// </summary>
    [ObservableProperty] private int _pageSlideDirection = 1;
    [ObservableProperty] private string _pageTitle = string.Empty;
    [ObservableProperty] private string _pageSubtitle = string.Empty;

    /// <summary>
    /// Raised after the new value has been saved to settings, and carries that value.
    /// </summary>
    public event EventHandler<bool>? MiniModeChanged;

    public MainViewModel(
        INavigationService navigation,
        INavigationCoordinator navigationCoordinator,
        IZapretStatusService statusService,
        IWinwsProcessService processService,
        IAppStatusNotifier statusNotifier,
        IAppSettingsService settingsService,
        IServiceProvider services,
        ILocalizationService localizationService,
        ILicenseAdminService licenseAdmin,
        ToastHostViewModel toastHost,
        AppTourViewModel appTour)
    {
        _navigation = navigation;
        _navigationCoordinator = navigationCoordinator;
        _statusService = statusService;
        _processService = processService;
        _statusNotifier = statusNotifier;
        _appSettingsService = settingsService;
        _services = services;
        _localizationService = localizationService;
        _licenseAdmin = licenseAdmin;
        _toastHost = toastHost;
        AppTour = appTour;
        appTour.HighlightSectionRequested += SetTourHighlight;

        _navigation.CurrentViewModelChanged += OnNavigationChanged;
        _navigationCoordinator.Navigating += OnNavigating;
        _navigationCoordinator.Navigated += OnNavigated;
        _statusNotifier.StatusChanged += OnStatusChanged;
        _localizationService.LanguageChanged += OnLanguageChanged;
        _licenseAdmin.AuthorizationChanged += OnLicenseAdminAuthorizationChanged;

        // The collection must exist before RebuildNavigation fills it. The developer entry appears
        // only when the license admin is already authorized.
        NavigationItems = [];
        RebuildNavigation("home", _licenseAdmin.IsAuthorized);

        // This also resolves and subscribes the LogViewModel, so log-count changes update the
        // badge from construction on.
        UpdateNavigationBadges();

        // If the stored value is true, the generated setter runs OnIsMiniModeChanged, which writes
        // the same value back. MiniModeChanged has no handlers yet at this point.
        IsMiniMode = _appSettingsService.Get().IsMiniMode;

        RefreshAppStatus();
    }

    /// <summary>
    /// The constructor does not navigate. Until this is called, no Navigated event fires and
    /// PageTitle stays empty.
    /// </summary>
    public void InitializeNavigation()
    {
        _navigationCoordinator.NavigateTo("home");
    }

    public string Title => "Detour";
    public string Version => AppVersion.DisplayVersion;
    /// <summary>
    /// Resolved from the container on first access, then cached for later reads.
    /// </summary>
    public BypassViewModel Bypass => _bypassViewModel ??= _services.GetRequiredService<BypassViewModel>();
    public ToastHostViewModel ToastHost => _toastHost;
    public AppTourViewModel AppTour { get; }
    public ObservableCollection<NavigationItemViewModel> NavigationItems { get; }

    public string MiniModeToolTip => AppCopy.Shell.MiniModeTooltip;
    public string MinimizeToolTip => AppCopy.Shell.Minimize;
    public string CloseToTrayToolTip => AppCopy.Shell.MinimizeToTray;
    public string VersionLine => string.Format(AppCopy.Shell.VersionFormat, Version);

    /// <summary>
    /// Reads straight through to the navigation service; OnNavigationChanged raises the change
    /// notification for it.
    /// </summary>
    public ObservableObject? CurrentViewModel => _navigation.CurrentViewModel;

    [RelayCommand]
    private void Navigate(NavigationItemViewModel item)
    {
        // Disabled entries are ignored, so clicking them neither navigates nor changes the slide
        // direction.
        if (!item.IsEnabled)
        {
            return;
        }

        _navigationCoordinator.NavigateTo(item.Id);
    }

    [RelayCommand]
    private void ToggleMiniMode()
    {
        // Goes through the generated setter so that OnIsMiniModeChanged saves the value and raises
        // MiniModeChanged.
        IsMiniMode = !IsMiniMode;
    }

    /// <summary>
    /// Goes through the coordinator, so the Navigating and Navigated handlers below run as they do
    /// for a menu click.
    /// </summary>
    public void NavigateTo(string sectionId)
    {
        _navigationCoordinator.NavigateTo(sectionId);
    }

    private void OnNavigating(object? sender, NavigationChangedEventArgs e)
    {
        // Computed before OnNavigated updates _currentSectionId, so the first argument is still
        // the section being left.
        PageSlideDirection = ResolveSlideDirection(_currentSectionId, e.SectionId);
    }

    private void OnNavigated(object? sender, NavigationChangedEventArgs e)
    {
        _currentSectionId = e.SectionId;
        PageTitle = e.PageTitle;
        PageSubtitle = e.PageSubtitle;
        // "stability" has no entry of its own and highlights Home. The loop includes the settings
        // item, so opening settings clears every list selection.
        var navSelectionId = e.SectionId == "stability" ? "home" : e.SectionId;

        foreach (var item in EnumerateNavigationItems())
        {
            item.IsSelected = item.Id == navSelectionId;
        }

        RefreshAppStatus();
    }

    /// <summary>
    /// Compares positions in navigation order. For example, home (0) to logs (5) gives 1, and logs
    /// back to fixes (1) gives -1. Home to stability normalizes both to "home" and keeps the
    /// previous direction. An id not in the list gives 1. Settings is enumerated last, so moving to
    /// it always slides forward.
    /// </summary>
    private int ResolveSlideDirection(string fromSectionId, string toSectionId)
    {
        var fromNavId = NormalizeNavId(fromSectionId);
        var toNavId = NormalizeNavId(toSectionId);
        if (fromNavId == toNavId)
        {
            return PageSlideDirection;
        }

        var orderedIds = EnumerateNavigationItems().Select(item => item.Id).ToList();
        var fromIndex = orderedIds.IndexOf(fromNavId);
        var toIndex = orderedIds.IndexOf(toNavId);
        if (fromIndex < 0 || toIndex < 0)
        {
            return 1;
        }

        return toIndex < fromIndex ? -1 : 1;
    }

    /// <summary>
    /// Maps sub-pages onto the entry that represents them in the menu.
    /// </summary>
    private static string NormalizeNavId(string sectionId)
    {
        return sectionId switch
        {
            "stability" => "home",
            "speedtest" => "autopick",
            _ => sectionId
        };
    }

    private void OnNavigationChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(CurrentViewModel));
    }

    private void OnStatusChanged(object? sender, EventArgs e)
    {
        RefreshAppStatus();
    }

    private void OnLogLineCountChanged(object? sender, EventArgs e)
    {
        UpdateNavigationBadges();
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // Prefers the selected entry and falls back to the current section when nothing is
        // selected. The stability check below only matters for that fallback.
        var selectedId = EnumerateNavigationItems().FirstOrDefault(i => i.IsSelected)?.Id ?? _currentSectionId;
        RebuildNavigation(selectedId == "stability" ? "home" : selectedId, _licenseAdmin.IsAuthorized);
        UpdateNavigationBadges();
        OnPropertyChanged(nameof(MiniModeToolTip));
        OnPropertyChanged(nameof(MinimizeToolTip));
        OnPropertyChanged(nameof(CloseToTrayToolTip));
        OnPropertyChanged(nameof(VersionLine));
        (PageTitle, PageSubtitle) = AppCopy.GetPageCopy(_currentSectionId);
        RefreshAppStatus();
    }

    public void RefreshAppStatus()
    {
        var status = _statusService.GetStatus();
        // Counts as active if either the status service reports the bypass running or the process
        // service has a managed process.
        IsBypassActive = status.IsBypassRunning || _processService.IsManagedProcessRunning;
        // The status summary is shown only while inactive; otherwise a fixed label replaces it.
        AppStatusLabel = IsBypassActive ? AppCopy.Status.BypassActive : status.StatusSummary;
        UpdateNavigationBadges();
    }

    /// <summary>
    /// ShowActiveDot on the fixes entry depends on this flag.
    /// </summary>
    partial void OnIsBypassActiveChanged(bool value)
    {
        UpdateNavigationBadges();
    }

    partial void OnIsMiniModeChanged(bool value)
    {
        _appSettingsService.Update(settings => settings.IsMiniMode = value);
        MiniModeChanged?.Invoke(this, value);
    }

    private void UpdateNavigationBadges()
    {
        // Must run before the loop, which dereferences _logViewModel with the null-forgiving
        // operator.
        EnsureLogViewModelSubscribed();
        foreach (var item in EnumerateNavigationItems())
        {
            // Only the logs entry gets a count badge and only the fixes entry gets the active dot;
            // all others are reset to none.
            item.Badge = item.Id == "logs"
                ? FormatLogBadge(_logViewModel!.TotalLogLineCount)
                : null;

            item.ShowActiveDot = item.Id == "fixes" && IsBypassActive;
        }
    }

    private void EnsureLogViewModelSubscribed()
    {
        if (_logViewModel != null)
        {
            return;
        }

        // Resolved once and stays subscribed until Dispose.
        _logViewModel = _services.GetRequiredService<LogViewModel>();
        _logViewModel.TotalLogLineCountChanged += OnLogLineCountChanged;
    }

    private void OnLicenseAdminAuthorizationChanged(object? sender, EventArgs e)
    {
        RefreshNavigationItems();
    }

    private void RefreshNavigationItems()
    {
        // If authorization was revoked while the developer page was selected, selection falls back
        // to Home. This only marks an entry selected; no navigation is issued, so the displayed
        // page stays as it is.
        var selectedId = EnumerateNavigationItems().FirstOrDefault(i => i.IsSelected)?.Id ?? _currentSectionId;
        var showDeveloper = _licenseAdmin.IsAuthorized;
        if (selectedId == "developer" && !showDeveloper)
        {
            selectedId = "home";
        }

        RebuildNavigation(selectedId, showDeveloper);
        UpdateNavigationBadges();
    }

    private void RebuildNavigation(string selectedId, bool showDeveloper)
    {
        // Speed test has no entry of its own and highlights Auto-pick. Callers map "stability"
        // themselves.
        if (selectedId == "speedtest")
        {
            selectedId = "autopick";
        }

        // Entries are recreated rather than updated, so badges and dots start empty. Every caller
        // runs UpdateNavigationBadges afterwards.
        NavigationItems.Clear();
        AddNavItem(CreateNavItem("home", AppCopy.Nav.Home, AppIcons.Home, selectedId));
        AddNavItem(CreateNavItem("fixes", AppCopy.Nav.Bypass, AppIcons.Bypass, selectedId));
        AddNavItem(CreateNavItem("autopick", AppCopy.Nav.AutoPick, AppIcons.AutoPick, selectedId));
        AddNavItem(CreateNavItem("telegram", AppCopy.Nav.Telegram, AppIcons.Telegram, selectedId));
        AddNavItem(CreateNavItem("diagnostics", AppCopy.Nav.Diagnostics, AppIcons.Diagnostics, selectedId));
        AddNavItem(CreateNavItem("logs", AppCopy.Nav.Logs, AppIcons.Logs, selectedId));
        if (showDeveloper)
        {
            AddNavItem(CreateNavItem("developer", AppCopy.Nav.Developer, AppIcons.Developer, selectedId));
        }
        SettingsNavigationItem = CreateNavItem("settings", AppCopy.Nav.Settings, AppIcons.Settings, selectedId);
    }

    private void AddNavItem(NavigationItemViewModel item)
    {
        NavigationItems.Add(item);
    }

    /// <summary>
    /// Yields the list entries in display order and then settings. ResolveSlideDirection relies on
    /// this order.
    /// </summary>
    private IEnumerable<NavigationItemViewModel> EnumerateNavigationItems()
    {
        foreach (var item in NavigationItems)
        {
            yield return item;
        }

        if (SettingsNavigationItem is not null)
        {
            yield return SettingsNavigationItem;
        }
    }

    private static NavigationItemViewModel CreateNavItem(
        string id,
        string title,
        string icon,
        string selectedId)
    {
        return new NavigationItemViewModel
        {
            Id = id,
            Title = title,
            Icon = icon,
            IsSelected = id == selectedId
        };
    }

    /// <summary>
    /// For example, 0 or a negative count gives null (no badge), 42 gives "42", and 1500 gives
    /// "999+".
    /// </summary>
    private static string? FormatLogBadge(int count)
    {
        if (count <= 0)
        {
            return null;
        }

        return count > 999 ? "999+" : count.ToString();
    }

    /// <summary>
    /// List entries are matched ignoring case, while settings needs an exact match. A null id
    /// matches nothing and clears every highlight.
    /// </summary>
    private void SetTourHighlight(string? sectionId)
    {
        foreach (var item in NavigationItems)
        {
            item.IsTourHighlighted = string.Equals(item.Id, sectionId, StringComparison.OrdinalIgnoreCase);
        }

        if (SettingsNavigationItem is not null)
        {
            SettingsNavigationItem.IsTourHighlighted = sectionId == "settings";
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        AppTour.HighlightSectionRequested -= SetTourHighlight;
        _navigation.CurrentViewModelChanged -= OnNavigationChanged;
        _navigationCoordinator.Navigating -= OnNavigating;
        _navigationCoordinator.Navigated -= OnNavigated;
        _statusNotifier.StatusChanged -= OnStatusChanged;
        if (_logViewModel != null)
        {
            _logViewModel.TotalLogLineCountChanged -= OnLogLineCountChanged;
        }

        _localizationService.LanguageChanged -= OnLanguageChanged;
        _licenseAdmin.AuthorizationChanged -= OnLicenseAdminAuthorizationChanged;
        _isDisposed = true;
    }
}
