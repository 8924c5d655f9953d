/*
 * Turns a section id from the shell into a typed view-model navigation, and wraps it in two events
 * that carry the section id and its page title and subtitle. NavigateTo first folds the
 * "speedtest" alias into "autopick" and looks up the page copy. It then raises Navigating, asks
 * INavigationService to switch view models, and raises Navigated. An unrecognised id falls back to
 * the home page, so Navigated can report a different section and copy than Navigating did.
 */
using Detour.Core.Localization;
using Detour.ViewModels.AutoPick;
using Detour.ViewModels.Bypass;
using Detour.ViewModels.Diagnostics;
using Detour.ViewModels.Home;
using Detour.ViewModels.Logs;
using Detour.ViewModels.Settings;
using Detour.ViewModels.Telegram;

namespace Detour.Infrastructure.Navigation;

public sealed class NavigationCoordinator : INavigationCoordinator
{
    private readonly INavigationService _navigation;

    public NavigationCoordinator(INavigationService navigation)
    {
        _navigation = navigation;
    }

    public event EventHandler<NavigationChangedEventArgs>? Navigating;

    public event EventHandler<NavigationChangedEventArgs>? Navigated;

    public void NavigateTo(string sectionId)
    {
        // The alias is resolved before the copy lookup and before both events, so listeners never
        // see "speedtest".
        if (sectionId == "speedtest")
            sectionId = "autopick";
        var (title, subtitle) = AppCopy.GetPageCopy(sectionId);
        // Raised before the view model changes; for an unknown id it still carries that id and
        // whatever copy GetPageCopy returned for it.
        Navigating?.Invoke(this, new NavigationChangedEventArgs
        {
            SectionId = sectionId,
            PageTitle = title,
            PageSubtitle = subtitle
        });

        switch (sectionId)
        {
            case "home":
                _navigation.NavigateTo<HomeViewModel>();
                break;
            case "fixes":
                _navigation.NavigateTo<BypassViewModel>();
                break;
            case "autopick":
                _navigation.NavigateTo<AutoPickViewModel>();
                break;
            case "telegram":
                _navigation.NavigateTo<TelegramViewModel>();
                break;
            case "logs":
                _navigation.NavigateTo<LogViewModel>();
                break;
            case "diagnostics":
                _navigation.NavigateTo<DiagnosticsViewModel>();
                break;
            case "developer":
                _navigation.NavigateTo<DeveloperLicenseViewModel>();
                break;
            case "settings":
                _navigation.NavigateTo<SettingsViewModel>();
                break;
            case "stability":
                _navigation.NavigateTo<StabilityDetailViewModel>();
                break;
            // Unknown ids such as "foo" are rewritten to "home" with the home copy, so Navigated
            // reports the page actually shown.
            default:
                sectionId = "home";
                _navigation.NavigateTo<HomeViewModel>();
                title = AppCopy.Pages.HomeTitle;
                subtitle = AppCopy.Pages.HomeSubtitle;
                break;
        }

        Navigated?.Invoke(this, new NavigationChangedEventArgs
        {
            SectionId = sectionId,
            PageTitle = title,
            PageSubtitle = subtitle
        });
    }
}

public sealed class NavigationChangedEventArgs : EventArgs
{
    public required string SectionId { get; init; }

    public required string PageTitle { get; init; }

    public required string PageSubtitle { get; init; }
}
